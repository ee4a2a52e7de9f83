/*
 * Builds the User-Agent header value the client sends, and holds the numeric error codes the
 * server can return, each paired in a dictionary with a string key. UserAgent joins a fixed
 * product token, the application version with its dots removed, a two-way platform tag and
 * ClientCode. ClientCode is generated once per process and then reused from a static cache. The
 * error codes are static readonly fields, so they are set during type initialization in the order
 * written, before the dictionary that uses them. GetMobileWebErrorCodeByErrorMessage maps a code
 * to one of two localized messages without consulting that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPHelper
    {
        public static readonly string HEADER_USER_AGENT = "User-Agent";
        /// <summary>
        /// Read once from CurrentApplicationVersion.version when the type initializes. UserAgent
        /// strips its dots, so "1.2.3" is sent as "123".
        /// </summary>
        public static readonly string HEADER_APPLICTION_VERSION = CurrentApplicationVersion.version;
        /// <summary>
        /// Cache for the generated client code. It stays null until ClientCode is first read, and
        /// is then returned on every later read for the life of the process, since nothing else
        /// assigns it.
        /// </summary>
        private static string _clientCode;
        
        /// <summary>
        /// Zero is the success code and maps to an empty string key. The remaining codes fall in
        /// separate numeric blocks: 1, 55-68, 71-75, 81-88, 91-101, 1001, 1701-1703, 1801-1804,
        /// 1901-1903, 2081-2084 and 2091-2094.
        /// </summary>
        public static readonly int ERR_CODE_OK = 0;
        public static readonly int ERR_CODE_USER_CLIENT_VERSION_IS_LOW = 1;
        public static readonly int ERR_CODE_NOT_CONFIG_VERSION_INFO = 55;
        public static readonly int ERR_CODE_USER_AGENT_IS_NULL = 56;
        public static readonly int ERR_CODE_USER_VERSION_IS_NULL = 57;
        public static readonly int ERR_CODE_INSPECT = 58;
        public static readonly int ERR_CODE_GAME_SERVER_IS_INSPECT = 59;
        public static readonly int ERR_CODE_GAME_SERVER_IS_INSPECT_IT_CHAT = 60;
        public static readonly int ERR_CODE_INCORRECT_PARAMETER = 61;
        public static readonly int ERR_CODE_IS_BLOCK_USER = 62;
        public static readonly int ERR_CODE_MAKE_NOT_SESSION = 63;
        public static readonly int ERR_CODE_FAIL_SESSION_CHECK = 64;
        public static readonly int ERR_CODE_PARAMS_IS_SHORT = 65;
        public static readonly int ERR_CODE_PARAMS_CONVERT_ERROR = 66;
        public static readonly int ERR_CODE_SYSTEM_ERROR = 67;
        public static readonly int ERR_CODE_PARAMS_NOT_VALUE = 68;

        public static readonly int ERR_CODE_INGAME_CONNECTED = 71;
        public static readonly int ERR_CODE_AUTHCODE = 72;
        public static readonly int ERR_CODE_AUTHCODE_WRONG = 73;
        public static readonly int ERR_CODE_SECONDPASSWORD = 74;
        public static readonly int ERR_CODE_SECONDPASSWORD_WRONG = 75;

        public static readonly int ERR_CODE_FROMCID_LOGIN = 81;
        public static readonly int ERR_CODE_TOCID_LOGIN = 82;
        public static readonly int ERR_CODE_GOLD_NOT_ENOUGH = 83;
        public static readonly int ERR_CODE_GOLD_TRANSFER_LIMIT_OVER = 84;
        public static readonly int ERR_CODE_ANOTHER_ACCOUNT = 85;
        public static readonly int ERR_CODE_CHECKSUM_1 = 86;
        public static readonly int ERR_CODE_CHECKSUM_2 = 87;
        public static readonly int ERR_CODE_SOLD_OUT = 88;

        public static readonly int ERR_CODE_TRADE_TIMELIMITITEM = 91;
        public static readonly int ERR_CODE_TRADE_NOTENOUGHLEVEL = 92;
        public static readonly int ERR_CODE_TRADE_PRICEOUTOFRANGE = 93;
        public static readonly int ERR_CODE_TRADE_MONEYLIMIT = 94;
        public static readonly int ERR_CODE_TRADE_OVERFLOW_FEE = 95;
        public static readonly int ERR_CODE_TRADE_NEGATIVE_FEE = 96;
        public static readonly int ERR_CODE_TRADE_INAVLID_FEE = 97;
        public static readonly int ERR_CODE_TRADE_NOTENOUGH_COUNT = 98;
        public static readonly int ERR_CODE_TRADE_PART_EXISTS = 99;
        public static readonly int ERR_CODE_TRADE_NOT_EXISTS_RECENT_LOGIN = 100;
        public static readonly int ERR_CODE_TRADE_NOT_TRADEABLE = 101;

        public static readonly int ERR_CODE_INVALIDE_DEVICE_TOKEN = 2091;
        public static readonly int ERR_CODE_DELETE_DEVICE_TOKEN_UID = 2092;
        public static readonly int ERR_CODE_DELETE_DEVICE_TOKEN = 2093;
        public static readonly int ERR_CODE_UPDATE_DEVICE_TOKEN = 2094;

        public static readonly int ERR_CODE_INVALIDE_REGISTRATION = 2081;
        public static readonly int ERR_CODE_DELETE_REGISTRATION_UID = 2082;
        public static readonly int ERR_CODE_DELETE_REGISTRATION = 2083;
        public static readonly int ERR_CODE_UPDATE_REGISTRATION = 2084;


        public static readonly int ERR_CODE_TARGET_NOT_EXISTS = 1901;
        public static readonly int ERR_CODE_TARGET_IS_MINE = 1902;
        public static readonly int ERR_CODE_TARGET_ALREADY_EXISTS = 1903;

        public static readonly int ERR_CODE_NOT_EXISTS_CHARACTER = 1801;
        public static readonly int ERR_CODE_NOT_EXISTS_GUILD = 1802;
        public static readonly int ERR_CODE_NOT_EXISTS_DEVICE = 1803;
        public static readonly int ERR_CODE_INVALIDE_DEVICE = 1804;


        public static readonly int ERR_CODE_WHISPER_BLOCK = 1701;
        public static readonly int ERR_CODE_WHISPER_CLIENT_SEND_FAIL = 1702;
        public static readonly int ERR_CODE_WHISPER_PUSH_SEND_FAIL = 1703;

        
            
        /// <summary>
        /// Keep new codes above the dictionary below. Static fields initialize in textual order, so
        /// a code declared after it would still read 0 when the collection initializer runs and
        /// clash with ERR_CODE_OK. The initializer calls Add, so any two codes sharing a value
        /// throw during type initialization.
        /// </summary>
        public static readonly int ERR_NOT_VALUE = 1001;

        /// <summary>
        /// errorCode key로 넣어준다.
        /// </summary>
        private static Dictionary<int, string> DIC_ERROR_MESSAGES = new Dictionary<int, string>()
        {
            { ERR_CODE_OK, string.Empty},
            { ERR_CODE_NOT_CONFIG_VERSION_INFO, "err_versioninfo_is_not_in_config"},
            { ERR_CODE_USER_CLIENT_VERSION_IS_LOW, "err_user_client_version_is_low"},
            { ERR_CODE_USER_AGENT_IS_NULL, "err_user_agent_is_null"},
            { ERR_CODE_USER_VERSION_IS_NULL, "err_user_version_isnull"},
            { ERR_CODE_GAME_SERVER_IS_INSPECT, "err_game_server_is_inspect"},
            { ERR_CODE_GAME_SERVER_IS_INSPECT_IT_CHAT, "err_game_server_is_inspect_it_chat"},
            { ERR_CODE_INCORRECT_PARAMETER, "err_incorrect_params"},
            { ERR_CODE_IS_BLOCK_USER, "err_is_block_user"},
            { ERR_CODE_MAKE_NOT_SESSION, "err_make_not_session"},
            { ERR_CODE_FAIL_SESSION_CHECK, "err_fail_session_check"},
            { ERR_CODE_PARAMS_IS_SHORT, "err_shot_parmas"},
            { ERR_CODE_PARAMS_CONVERT_ERROR, "err_params_convert_error"},
            { ERR_CODE_SYSTEM_ERROR, "err_system_error"},
            { ERR_CODE_PARAMS_NOT_VALUE, "err_params_not_value"},
            { ERR_NOT_VALUE, "err_not_value"},

            { ERR_CODE_INGAME_CONNECTED, "error_ingame_connected"},
            { ERR_CODE_AUTHCODE, "error_authcode"},
            { ERR_CODE_AUTHCODE_WRONG, "error_authcode_wrong"},
            { ERR_CODE_SECONDPASSWORD, "error_second_password"},
            { ERR_CODE_SECONDPASSWORD_WRONG, "error_second_password_wrong"},

            { ERR_CODE_FROMCID_LOGIN, "error_fromcid_login"},
            { ERR_CODE_TOCID_LOGIN, "error_tocid_login"},
            { ERR_CODE_GOLD_NOT_ENOUGH, "error_gold_not_enough"},
            { ERR_CODE_GOLD_TRANSFER_LIMIT_OVER, "error_gold_transfer_limit_over"},
            { ERR_CODE_ANOTHER_ACCOUNT, "error_another_account"},
            { ERR_CODE_CHECKSUM_1, "error_checksum_1"},
            { ERR_CODE_CHECKSUM_2, "error_checksum_2"},
            { ERR_CODE_SOLD_OUT, "error_sold_out"},
            { ERR_CODE_TRADE_TIMELIMITITEM, "error_trade_timelimit_item"},
            { ERR_CODE_TRADE_NOTENOUGHLEVEL, "error_trade_notenough_level"},
            { ERR_CODE_TRADE_PRICEOUTOFRANGE, "error_trade_price_out_of_range"},
            { ERR_CODE_TRADE_MONEYLIMIT, "error_trade_money_limit_to_trade_item"},
            { ERR_CODE_TRADE_OVERFLOW_FEE, "error_trade_money_overflow_fee"},
            { ERR_CODE_TRADE_NEGATIVE_FEE, "error_trade_money_negative_fee"},
            { ERR_CODE_TRADE_INAVLID_FEE, "error_trade_invalid_Fee"},
            { ERR_CODE_TRADE_NOTENOUGH_COUNT, "error_trade_notenough_count"},
            { ERR_CODE_TRADE_PART_EXISTS, "error_trade_part_exists"},
            { ERR_CODE_TRADE_NOT_EXISTS_RECENT_LOGIN, "error_trade_not_exists_recent_login"},
            { ERR_CODE_TRADE_NOT_TRADEABLE, "error_trade_not_tradeable"},
    
            {ERR_CODE_INVALIDE_DEVICE_TOKEN, "error_invalid_device_token"},
            {ERR_CODE_DELETE_DEVICE_TOKEN_UID, "error_delete_device_token_uid"},
            {ERR_CODE_DELETE_DEVICE_TOKEN, "error_delete_device_token"},
            {ERR_CODE_UPDATE_DEVICE_TOKEN, "error_update_device_token"},

            {ERR_CODE_INVALIDE_REGISTRATION, "error_invalid_registration"},
            {ERR_CODE_DELETE_REGISTRATION_UID, "error_delete_registration_uid"},
            {ERR_CODE_DELETE_REGISTRATION, "error_delete_registration"},
            {ERR_CODE_UPDATE_REGISTRATION, "error_update_registration"},

            {ERR_CODE_TARGET_NOT_EXISTS, "error_target_not_exists"},
            {ERR_CODE_TARGET_IS_MINE, "error_target_is_mine"},
            {ERR_CODE_TARGET_ALREADY_EXISTS, "error_target_already_exists"},

            {ERR_CODE_NOT_EXISTS_CHARACTER, "error_does_not_exists_character"},
            {ERR_CODE_NOT_EXISTS_GUILD, "error_guild_not_exists"},
            {ERR_CODE_NOT_EXISTS_DEVICE, "error_device_not_exists"},
            {ERR_CODE_INVALIDE_DEVICE, "error_invalid_device"},

            {ERR_CODE_WHISPER_BLOCK, "error_whisper_block"},
            {ERR_CODE_WHISPER_CLIENT_SEND_FAIL, "error_whisper_client_send_fail"},
            {ERR_CODE_WHISPER_PUSH_SEND_FAIL, "error_whisper_push_send_fail"},



        };
        
        /// <summary>
        /// Recomputed on every read, except for the cached ClientCode. For example, version "1.2.3"
        /// on an iPhone yields "heroes_plus 123 IOS " followed by the code.
        /// </summary>
        public static string UserAgent
        {
            get
            {
                // Every platform other than IPhonePlayer, including the editor, is reported as
                // AOS.
                string platform = "AOS";
                if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                {
                    platform = "IOS";
                }
                return string.Format("{0} {1} {2} {3}", "heroes_plus", HEADER_APPLICTION_VERSION.Replace(".", string.Empty), platform, ClientCode);
            }
        }

        /// <summary>
        /// Lazily builds the code on first use: a plaintext of time, platform and a random number
        /// is passed to AESEncryption.Encrypt. The bytes it returns are Base64-encoded and cached
        /// in _clientCode.
        /// </summary>
        private static string ClientCode
        {
            get
            {
                string code = _clientCode;
                // An empty cache is treated like null, so generation runs again until a non-empty
                // code is stored.
                if (!string.IsNullOrEmpty(code))
                {
                    return code;
                }
                
                string platform = Utils.GetPlatformToString(UnityEngine.Application.platform);
                // Fourteen digits of local time, from year down to second.
                string time = DateTime.Now.ToString("yyyyMMddHHmmss");
                //0000~3999
                int x = UnityEngine.Random.Range(0, 4000); 
                // D4 zero-pads, so x = 42 becomes "0042". The upper bound 4000 is exclusive in the
                // integer overload of Range, which keeps the value to four digits.
                string serverCode = string.Format("{0:D4}", x);
                // Time, platform string and the four digits are concatenated with no separators.
                string plainText = string.Format("{0}{1}{2}", time, platform, serverCode);
                
                // Both the plaintext and the fixed key string are passed as UTF-8 bytes.
                byte[] results = AESEncryption.Encrypt(Encoding.UTF8.GetBytes(plainText), Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
                // Base64 keeps the byte result printable so it can sit in the header text.
                _clientCode = Convert.ToBase64String(results);

                // The generated code is logged only in debug builds.
                if(UnityEngine.Debug.isDebugBuild)
                {
                    UnityEngine.Debug.Log(_clientCode);
                }
                return _clientCode;
            }
        }
        
        /// <summary>
        /// The code argument only selects between two localization keys. -1 gives the server-error
        /// message, and every other value, including 0 and all the codes above, gives the other
        /// key. DIC_ERROR_MESSAGES is not consulted here.
        /// </summary>
        public static string GetMobileWebErrorCodeByErrorMessage(int code)
        {
            if(code == -1)
            {
                return Localization.Get("web_error_server");
            }
            else
            {
                return Localization.Get("web_error_notdate");
            }
        }
    }

}
