/*
 * Static PlayerPrefs helpers for subclasses. Setters save at once; on PlayerPrefsException they
 * log and return false. Getters return -1, or an empty string, for a missing key or a failed read.
 * Bools are stored as 1 and 0. The Not variants invert that, so a missing key reads as true. With
 * multi set, strings are stored as Base64 of their UTF-8 bytes.
 */
using UnityEngine;
using System;
using System.Text;

public abstract class CPrefs : MonoBehaviour
{
	protected CPrefs ()
	{
	}
	
	protected static bool setInt (string key, int value)
	{
		try {
			PlayerPrefs.SetInt (key, value);
            PlayerPrefs.Save();
			return true;
		} catch (PlayerPrefsException e) {
			Debug.LogError (e);
			return false;
		}
	}
	
	/// <summary>
	/// A missing key reads as -1, so getBool on an unset key returns false.
	/// </summary>
	protected static int getInt (string key)
	{
		try {
			return PlayerPrefs.GetInt (key, -1);
		} catch (PlayerPrefsException e) {
			Debug.LogException (e);
			return -1;
		}
	}
	
	protected static bool setFloat (string key, float value)
	{
		try {
			PlayerPrefs.SetFloat (key, value);
            PlayerPrefs.Save();
			return true;
		} catch (PlayerPrefsException e) {
			Debug.LogError (e);
			return false;
		}
	}
	
	protected static float getFloat (string key)
	{
		try {
			return PlayerPrefs.GetFloat (key, -1f);
		} catch (PlayerPrefsException e) {
			Debug.LogException (e);
			return -1f;
		}
	}

	protected static bool setBool (string key, bool isbool)
	{
		int nVaule = isbool ? 1 : 0;
		return setInt (key, nVaule);
	}
	
	protected static bool getBool (string key)
	{
		int nValue = getInt (key);
		return (nValue == 1 ? true : false);
	}

    /// <summary>
    /// A missing key gives -1, which is clamped to 0, so the result is true. A stored 1 gives
    /// false. Pair this only with setNotBool, which writes 0 for true.
    /// </summary>
    protected static bool getNotBool(string key)
    {
        int nValue = getInt(key);

        if (nValue <= -1)
        {
            nValue = 0;
        }
        return (nValue == 0 ? true : false);
    }

    protected static bool setNotBool (string key, bool isbool)
    {
        int nVaule = isbool ? 0 : 1;
        return setInt(key, nVaule);
    }
	
	/// <summary>
	/// multi must match the flag used when writing. With multi true, a value that is not Base64
	/// makes Convert.FromBase64String throw a FormatException, and this method does not catch it.
	/// </summary>
	protected static string getString (string key, bool multi = false)
	{
		string result = string.Empty;
		try {
			result = PlayerPrefs.GetString (key);
		} catch (PlayerPrefsException e) {
			Debug.LogException (e);
			return result;
		}
		
		if (multi == false) {
			return result;
		}

		if (!string.IsNullOrEmpty(result)) {
			byte[] decBytes = System.Convert.FromBase64String(result);
			string decStr = System.Text.Encoding.UTF8.GetString(decBytes);

			return decStr;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// multi encodes the text as Base64 of its UTF-8 bytes, e.g. "hi" is stored as "aGk=".
	/// </summary>
	protected static bool setString (string key, string value, bool multi = false)
	{
		string result = value;
		if (multi) {
			byte[] encBytes = System.Text.Encoding.UTF8.GetBytes(result);
            string encStr = System.Convert.ToBase64String(encBytes);

            result = encStr;
		}
		
		try {
			PlayerPrefs.SetString (key, result);
            PlayerPrefs.Save();
			return true;
		} catch (PlayerPrefsException e) {
			Debug.LogException (e);
			return false;
		}
	}


}
