/*
 * Holds three tri-state flags and an optional list of default login types, read from a JSON string
 * by FromJson and written back as JSON text by ToString. Each flag starts at NOT_INITIALIZED (-1)
 * and changes only when its setter runs. Each getter returns true for one enum value only, so an
 * unset flag reads as false. FromJson reads each field in its own try block, so a missing or
 * malformed field keeps its default while the other fields still load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;

namespace WELVIVIK
{
	public class NPOptions
	{
		/// <summary>
		/// The numbering here runs opposite to the other two enums: passing true to
		/// setSkipPushAgree stores DISABLED (1), so a stored 1 means the push-agree step is
		/// skipped.
		/// </summary>
		public enum PushAgreeOption
		{
			NOT_INITIALIZED = -1,
			ENABLED = 0,
			DISABLED = 1,
		}

		public enum GoogleSignInInsteadOfGcidLoginOption
		{
			NOT_INITIALIZED = -1,
			DISABLED = 0,
			ENABLED = 1,
		}

		public enum NgsmOption
		{
			NOT_INITIALIZED = -1,
			DISABLED = 0,
			ENABLED = 1,
		}

		private List<NPLoginType> defaultLoginTypeList;
		private PushAgreeOption skipPushAgree;
		private GoogleSignInInsteadOfGcidLoginOption googleSignInInsteadOfGcidLogin;
		private NgsmOption useNgsm;

		public NPOptions()
		{
			this.defaultLoginTypeList = null;
			this.skipPushAgree = PushAgreeOption.NOT_INITIALIZED;
			this.googleSignInInsteadOfGcidLogin = GoogleSignInInsteadOfGcidLoginOption.NOT_INITIALIZED;
			this.useNgsm = NgsmOption.NOT_INITIALIZED;
		}

		public List<NPLoginType> DefaultLoginTypeList
		{
			set { this.defaultLoginTypeList = value; }
			get { return this.defaultLoginTypeList; }
		}

		public bool isSkipPushAgree()
		{
			// Returns true only for DISABLED; both ENABLED and NOT_INITIALIZED give false.
			return (this.skipPushAgree == PushAgreeOption.DISABLED) ? true : false;
		}

		public void setSkipPushAgree(bool skip)
		{
			if (skip) {
				this.skipPushAgree = PushAgreeOption.DISABLED;
			}
			else {
				this.skipPushAgree = PushAgreeOption.ENABLED;
			}
		}

		public bool isGoogleSignInInsteadOfGcidLogin()
		{
			return (this.googleSignInInsteadOfGcidLogin == GoogleSignInInsteadOfGcidLoginOption.ENABLED) ? true : false;
		}

		public void setGoogleSignInInsteadOfGcidLogin(bool enable)
		{
			if (enable) {
				this.googleSignInInsteadOfGcidLogin = GoogleSignInInsteadOfGcidLoginOption.ENABLED;
			}
			else {
				this.googleSignInInsteadOfGcidLogin = GoogleSignInInsteadOfGcidLoginOption.DISABLED;
			}
		}

		public bool isNgsmEnabled()
		{
			return (this.useNgsm == NgsmOption.ENABLED) ? true : false;
		}

		public void setNgsmEnabled(bool enable)
		{
			if (enable) {
				this.useNgsm = NgsmOption.ENABLED;
			}
			else {
				this.useNgsm = NgsmOption.DISABLED;
			}
		}

		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			// Each enum is written as its integer, so an unset flag appears as -1; after
			// setSkipPushAgree(true) this writes "skipPushAgree":1.
			sb.Append("\"").Append("skipPushAgree").Append("\"").Append(":").Append(Convert.ToInt32(this.skipPushAgree)).Append(",");
			sb.Append("\"").Append("googleSignInInsteadOfGcidLogin").Append("\"").Append(":").Append(Convert.ToInt32(this.googleSignInInsteadOfGcidLogin)).Append(",");
			sb.Append("\"").Append("useNgsm").Append("\"").Append(":").Append(Convert.ToInt32(this.useNgsm)).Append(",");
			sb.Append("\"").Append("defaultLoginTypeList").Append("\"").Append(":");
			// A null list and an empty list both produce [], so the output cannot tell them apart.
			if (this.defaultLoginTypeList == null) {
				sb.Append("[]");
			}
			else {
				sb.Append("[");
				bool first = true;
				// Commas go only between items, so a list holding types 1 and 3 prints [1,3].
				foreach (NPLoginType loginType in this.defaultLoginTypeList) {
					if (first) {
						first = false;
						sb.Append(Convert.ToString((int)loginType));
					}
					else {
						sb.Append(",").Append(Convert.ToString((int)loginType));
					}
				}
				sb.Append("]");
			}
			sb.Append("}");
			return sb.ToString();
		}

		internal static NPOptions FromJson(String jsonRaw)
		{
			NPAccount.ToyDebugLog("getOptions jsonRaw:" + jsonRaw);
			NPOptions options = new NPOptions();

			JSONNode rootJSONNode = JSON.Parse(jsonRaw);
			// When the text does not parse, every field keeps its constructor default.
			if (rootJSONNode == null) {
				return options;
			}

			try {
				NPAccount.ToyDebugLog("skipPushAgree:[" + (string)rootJSONNode["skipPushAgree"] + "]");
				int intVal;
				// Only an integer value of 1 maps to true, and any other integer maps to false. A
				// missing or non-numeric value fails TryParse and leaves the flag at
				// NOT_INITIALIZED. For example, 1 calls setSkipPushAgree(true), which stores
				// DISABLED (1), so reading the ToString output back gives the same value.
				if (int.TryParse((string)rootJSONNode["skipPushAgree"], out intVal)) {
					bool boolVal = ((intVal == 1) ? true : false);
					options.setSkipPushAgree(boolVal);
				}
			}
			catch (Exception e) {
				NPAccount.ToyDebugLog("JsonToObject Exception:" + e);
			}

			try {
				NPAccount.ToyDebugLog("googleSignInInsteadOfGcidLogin:[" + (string)rootJSONNode["googleSignInInsteadOfGcidLogin"] + "]");
				int intVal;
				if (int.TryParse((string)rootJSONNode["googleSignInInsteadOfGcidLogin"], out intVal)) {
					bool boolVal = ((intVal == 1) ? true : false);
					options.setGoogleSignInInsteadOfGcidLogin(boolVal);
				}
			}
			catch (Exception e) {
				NPAccount.ToyDebugLog("JsonToObject Exception:" + e);
			}

			try {
				NPAccount.ToyDebugLog("useNgsm:[" + (string)rootJSONNode["useNgsm"] + "]");
				int intVal;
				if (int.TryParse((string)rootJSONNode["useNgsm"], out intVal)) {
					bool boolVal = ((intVal == 1) ? true : false);
					options.setNgsmEnabled(boolVal);
				}
			}
			catch (Exception e) {
				NPAccount.ToyDebugLog("JsonToObject Exception:" + e);
			}

			try {
				List<NPLoginType> defaultLoginTypeList = new List<NPLoginType>();
				// Any exception in this block is logged, and DefaultLoginTypeList stays null
				// because it is assigned only after the loop ends.
				SimpleJSON.JSONArray jsonList = (SimpleJSON.JSONArray)rootJSONNode["defaultLoginTypeList"];
				NPAccount.ToyDebugLog("jsonList:" + jsonList.ToString());
				for (int i = 0; i < jsonList.Count; i++) {
					int intVal;
					// Items that are not integers are logged and skipped. Every integer is cast to
					// NPLoginType as it stands.
					if (int.TryParse((string)jsonList[i], out intVal)) {
						defaultLoginTypeList.Add((NPLoginType)intVal);
					}
					else {
						NPAccount.ToyDebugLog("item type is not int");
					}
				}
				options.DefaultLoginTypeList = defaultLoginTypeList;
			}
			catch (Exception e) {
				NPAccount.ToyDebugLog("JsonToObject Exception:" + e);
			}

			return options;
		}
	}
}
