# Stand-in resource bundles for the game server's S3 data: each bundle is a zip of assets by name,
# each with a small Unity-style .manifest beside it. Run again after the settings or the localization change.
import glob, os, zipfile
root = os.path.dirname(os.path.abspath(__file__))
src = os.path.join(root, "..", "..", "src", "Resources")
out = os.path.join(root, "data", "s3", "resources", "AOS", "1")
def read(pattern, default):
    found = sorted(glob.glob(os.path.join(src, pattern)))
    return open(found[0], "rb").read() if found else default
bundles = {
    "AssetBundles": {"AssetBundleManifest": b"atlas\ntext\n"},
    "atlas": {"Main_Char01_atlas": b""},
    "text": {"Context": read("Config/KO_KR/Context.*", b"{}"), "Localization": read("Localization/Localization.*", b"KEY,Korea\n")},
}
os.makedirs(out, exist_ok=True)
for name, assets in bundles.items():
    with zipfile.ZipFile(os.path.join(out, name), "w", zipfile.ZIP_DEFLATED) as z:
        for asset, data in assets.items():
            z.writestr(zipfile.ZipInfo(asset, (2024, 1, 1, 0, 0, 0)), data, zipfile.ZIP_DEFLATED)
    with open(os.path.join(out, name + ".manifest"), "w") as f:
        f.write("ManifestFileVersion: 0\nAssets:\n" + "".join("- %s\n" % a for a in assets))
