// IKVM.NET Java2Silverlight Conversion

namespace bambino
{
	namespace network
	{
		/// <summary>
		/// Holds only constants for the network code. Since every member is const, callers use the
		/// type name, and the empty public constructor adds nothing.
		/// </summary>
		public class Protocol
		{
			public Protocol()
			{
			}
			/// <summary>
			/// Chunk type ids 0 and 1. The CHUNK_ ids below start at 2, after these two.
			/// </summary>
			public const sbyte ID_CHUNK_TYPE_ERROR = 0;
			public const sbyte ID_CHUNK_TYPE_EOT = 1;
			/// <summary>
			/// NetworkThread.run compares IAppServices.getNetworkState with this value. Any other
			/// value goes to the job's onError with "Network error", and that job is not processed.
			/// </summary>
			public const sbyte NETWORK_RADIO_OK = (sbyte)(0);
			/// <summary>
			/// These are radio and transport errors running from -1 down to -9.
			/// ERROR_SECURITY_SETTINGS stands apart at -127, one above the sbyte minimum of -128.
			/// </summary>
			public const sbyte ERROR_NETWORK = -1;
			public const sbyte ERROR_UNEXPECTED = -2;
			public const sbyte ERROR_TIMEOUT = -3;
			public const sbyte ERROR_PROXY_AUTH = -4;
			public const sbyte ERROR_RADIO_OFF = -5;
			public const sbyte ERROR_RADIO_NO_COVERAGE = -6;
			public const sbyte ERROR_RADIO_LOW_BATTERY = -7;
			public const sbyte ERROR_RADIO_IN_PROCCESS = -8;
			public const sbyte ERROR_HTTP = -9;
			public const sbyte ERROR_SECURITY_SETTINGS = -127;
			/// <summary>
			/// These are positive, so they overlap the REQUEST_ and CHUNK_ values 3 to 5. A value's
			/// meaning depends on which field carries it.
			/// </summary>
			public const sbyte ERROR_CELL_ID_USER_NOT_AUTHORIZED = (sbyte)(3);
			public const sbyte ERROR_CELL_ID_POSITION_NOT_ACCURATE = (sbyte)(4);
			public const sbyte ERROR_CELL_ID_ROAMING = (sbyte)(5);
			/// <summary>
			/// The request type ids shown run from 1 to 29 with no 20. Ids 21 and 24 are declared
			/// later, out of numeric order.
			/// </summary>
			public const sbyte REQUEST_STARTUP = (sbyte)(1);
			public const sbyte REQUEST_LOCATION_SEARCH = (sbyte)(2);
			public const sbyte REQUEST_POI_SEARCH = (sbyte)(3);
			public const sbyte REQUEST_ROUTE = (sbyte)(4);
			public const sbyte REQUEST_STORED_LOCATIONS = (sbyte)(5);
			public const sbyte REQUEST_MAP = (sbyte)(6);
			public const sbyte REQUEST_REGISTER = (sbyte)(7);
			public const sbyte REQUEST_LOGIN = (sbyte)(8);
			public const sbyte REQUEST_PEDESTRIAN_ROUTE = (sbyte)(9);
			public const sbyte REQUEST_REVERSE_GC = (sbyte)(10);
			public const sbyte REQUEST_RES_SYNCH = (sbyte)(11);
			public const sbyte REQUEST_ACTIVATE = (sbyte)(12);
			public const sbyte REQUEST_REGISTER_TEXT = (sbyte)(13);
			public const sbyte REQUEST_ROUTE_UPDATE = (sbyte)(14);
			public const sbyte REQUEST_REMOTE_LOCATIONS_IMPORT = (sbyte)(15);
			public const sbyte REQUEST_REMOTE_ADD_BOOK_UPDATE = (sbyte)(16);
			public const sbyte REQUEST_CDECK = (sbyte)(17);
			public const sbyte REQUEST_MAP_TILE = (sbyte)(18);
			public const sbyte REQUEST_CELL_ID_LOCATIONS = (sbyte)(19);
			public const sbyte REQUEST_KEEP_ALIVE = (sbyte)(22);
			public const sbyte REQUEST_AUDIT = (sbyte)(23);
			public const sbyte REQUEST_SINGLE_LINE_SEARCH = (sbyte)(25);
			public const sbyte REQUEST_MANUAL_ROUTE = (sbyte)(21);
			public const sbyte REQUEST_SAVE_SHARELOC = (sbyte)(24);
			public const sbyte REQUEST_WEATHER = (sbyte)(26);
			public const sbyte REQUEST_ADVERTISE_REPORT = (sbyte)(27);
			public const sbyte REQUEST_LOCATION_MORE_INFO = (sbyte)(28);
			public const sbyte REQUEST_KEY_VALUE = (sbyte)(29);
			public const sbyte CHUNK_RESOURCE_UPDATE = (sbyte)(2);
			public const sbyte CHUNK_RESOURCE_DELETE = (sbyte)(3);
			public const sbyte CHUNK_LOCATION = (sbyte)(4);
			public const sbyte CHUNK_ROUTE_RESPONSE_HEADER = (sbyte)(5);
			public const sbyte CHUNK_ROUTE_RESPONSE_BODY = (sbyte)(6);
			public const sbyte CHUNK_ROUTE_RESPONSE_VPOLY = (sbyte)(30);
			public const sbyte CHUNK_ROUTE_RESPONSE_VPOI = (sbyte)(36);
			public const sbyte CHUNK_POI = (sbyte)(7);
			public const sbyte CHUNK_DAILY_MESSAGES = (sbyte)(8);
			public const sbyte CHUNK_MAP_IMAGE = (sbyte)(9);
			public const sbyte CHUNK_REGISTER_RESPONSE = (sbyte)(10);
			public const sbyte CHUNK_LOGIN_RESPONSE = (sbyte)(11);
			public const sbyte CHUNK_PEDESTRIAN_ROUTE = (sbyte)(12);
			public const sbyte CHUNK_PEDESTRIAN_ROUTE_IMAGE = (sbyte)(13);
			public const sbyte CHUNK_REVERSE_GC = (sbyte)(14);
			public const sbyte CHUNK_RES_VERIFY = (sbyte)(15);
			public const sbyte CHUNK_RES_SYNC = (sbyte)(16);
			public const sbyte CHUNK_TRAFFIC = (sbyte)(17);
			public const sbyte CHUNK_ROUTE_RESPONSE_META = (sbyte)(18);
			public const sbyte CHUNK_ACTIVATE = (sbyte)(19);
			public const sbyte CHUNK_REGISTER_TEXT = (sbyte)(20);
			public const sbyte CHUNK_REMOTE_LOCATIONS_RESPONSE = (sbyte)(24);
			public const sbyte CHUNK_REMOTE_ADDRESS_RESPONSE = (sbyte)(25);
			public const sbyte CHUNK_CDECK_RESPONSE = (sbyte)(26);
			public const sbyte CHUNK_UPDATE_ROUTE_HEADER = (sbyte)(27);
			public const sbyte CHUNK_UPDATE_ROUTE_BODY = (sbyte)(28);
			public const sbyte CHUNK_CELL_ID_RESPONSE = (sbyte)(29);
			public const sbyte CHUNK_TILE_IMAGE = (sbyte)(30);
			public const sbyte CHUNK_MANUAL_ALTERNATIVE = (sbyte)(31);
			public const sbyte CHUNK_UPDATE_ROUTE_META = (sbyte)(32);
			public const sbyte CHUNK_ON_ROUTE_ALTERNATIVE = (sbyte)(33);
			public const sbyte CHUNK_CHANGE_ROUTE = (sbyte)(34);
			public const sbyte CHUNK_KEEP_ALIVE_RESPONSE = (sbyte)(35);
			public const sbyte CHUNK_AUDIT_RESPONSE = (sbyte)(36);
			public const sbyte CHUNK_SAVE_SHARE_LOC = (sbyte)(37);
			public const sbyte CHUNK_SINGLELINE_SEARCH_SCREEN_RESPONSE = (sbyte)(38);
			public const sbyte CHUNK_SINGLELINE_SEARCH_RESULTS_RESPONSE = (sbyte)(39);
			public const sbyte CHUNK_WEATHER = (sbyte)(40);
			public const sbyte CHUNK_ADVERTISE = (sbyte)(41);
			public const sbyte CHUNK_SINGLELINE_SEARCH_REDIRECTION = (sbyte)(42);
			public const sbyte CHUNK_SINGLELINE_SEARCH_MESSAGE = (sbyte)(43);
			public const sbyte CHUNK_START_ROUTE_ALTERNATIVES = (sbyte)(44);
			public const sbyte CHUNK_ADVERTISE_REPORT_ACK = (sbyte)(45);
			public const sbyte CHUNK_LOCATION_MORE_INFO = (sbyte)(46);
			/// <summary>
			/// Server error codes are negative and grouped by tens: -1x, -2x, -3x, -4x, -5x, -6x,
			/// -7x, -8x, -90, -10x and -11x. Each group shares the prefix that follows ERR_ in its
			/// names.
			/// </summary>
			public const sbyte ERR_RGC_GENERAL = (sbyte)((- 10));
			public const sbyte ERR_RGC_NO_NEAR_LOCATION = (sbyte)((- 11));
			public const sbyte ERR_RGC_LOCATION_OUT_OF_COVERAGE = (sbyte)((- 12));
			public const sbyte ERR_MAP_GENERAL = (sbyte)((- 20));
			public const sbyte ERR_MAP_OVERVIEW_NO_ROUTE = (sbyte)((- 21));
			public const sbyte ERR_ROUTE_GENERAL = (sbyte)((- 30));
			public const sbyte ERR_ROUTE_ORG_DEST_SAME = (sbyte)((- 31));
			public const sbyte ERR_ROUTE_ORG_DEST_NOT_COVERED = (sbyte)((- 32));
			public const sbyte ERR_CANNOT_CALCULATE_ROUTE = (sbyte)((- 33));
			public const sbyte ERR_ROUTE_UNAUTHORIZED = (sbyte)((- 34));
			public const sbyte ERR_LOGIN_GENERAL = (sbyte)((- 40));
			public const sbyte ERR_LOGIN_DATA = (sbyte)((- 41));
			public const sbyte ERR_LOGIN_INVALID_TICKET = (sbyte)((- 42));
			public const sbyte ERR_REGISTRATION_GENERAL = (sbyte)((- 50));
			public const sbyte ERR_REGISTER_CODE_NOT_FOUND = (sbyte)((- 51));
			public const sbyte ERR_REGISTER_CODE_ALREADY_BIND = (sbyte)((- 52));
			public const sbyte ERR_REGISTER_CODE_IS_DEACTIVATED = (sbyte)((- 53));
			public const sbyte ERR_REGISTER_NO_TRANSFERS_LEFT = (sbyte)((- 54));
			public const sbyte ERR_REGISTER_UPGRADE_FAILED = (sbyte)((- 55));
			public const sbyte ERR_REGISTER_MULTIPLE_TRIALS = (sbyte)((- 56));
			public const sbyte ERR_REGISTER_CONTRACT_NOT_APPLICABLE = (sbyte)((- 57));
			public const sbyte ERR_REGISTER_RMS_NOT_APPLICABLE = (sbyte)((- 58));
			public const sbyte ERR_DE_ACTIVATE_FAILED = (sbyte)((- 59));
			public const sbyte ERR_GENERAL_UNKNOWN = (sbyte)((- 60));
			public const sbyte ERR_GENERAL_SESSION_EXPIRED = (sbyte)((- 61));
			public const sbyte ERR_GENERAL_REQUEST_PARSING = (sbyte)((- 62));
			public const sbyte ERR_AUTHORIZATION_GENERAL = (sbyte)((- 70));
			public const sbyte ERR_AUTHORIZATION_FAILURE = (sbyte)((- 71));
			public const sbyte ERR_POI_GENERAL = (sbyte)((- 80));
			public const sbyte ERR_POI_DATA_NOT_SYNC = (sbyte)(81);
			public const sbyte ERR_RESOURCE_SYNC = (sbyte)((- 90));
			public const sbyte ERR_POSTCODE_COUNTRY_UNKNOWN = (sbyte)((- 100));
			public const sbyte ERR_POSTCODE_NOT_FOUND = (sbyte)((- 101));
			public const sbyte ERR_AVOID_FAILED_TOLLWAY = (sbyte)((- 110));
			public const sbyte ERR_AVOID_FAILED_HIGHWAY = (sbyte)((- 111));
			public const sbyte ERR_AVOID_FAILED_FERRY = (sbyte)((- 112));
			public const sbyte ERR_AVOID_FAILED_UNPAVE = (sbyte)((- 113));
			public const sbyte ERR_AVOID_FAILED_PA_A = (sbyte)((- 114));
			public const sbyte ERR_AVOID_FAILED_PA_B = (sbyte)((- 115));
			public const sbyte ERR_AVOID_FAILED_PA_C = (sbyte)((- 116));
			/// <summary>
			/// This group of four (-95 to -98) sits inside the -9x range, next to ERR_RESOURCE_SYNC
			/// at -90.
			/// </summary>
			public const sbyte ERR_UDM_GENERAL = (sbyte)((- 95));
			public const sbyte ERR_UDM_ABOOK_FULL = (sbyte)((- 96));
			public const sbyte ERR_UDM_ABOOK_ENTRY_ID_NOT_VALID = (sbyte)((- 97));
			public const sbyte ERR_UDM_REQ_TYPE_NOT_VALID = (sbyte)((- 98));
			public const int SERVER_DEFINED_SIZE = -1;
			public const int SERVER_DEFINED_POR = int.MinValue;
			/// <summary>
			/// The factor scale runs from PREFER_MAX_FACTOR (-99) through INDIFFERENT_FACTOR (0) to
			/// AVOID_MAX_FACTOR (99). The sign selects avoid or prefer, and these five constants
			/// mark the two ends, the middle and the two values nearest zero.
			/// </summary>
			public const short AVOID_MAX_FACTOR = (short)(99);
			public const short AVOID_MIN_FACTOR = (short)(1);
			public const short INDIFFERENT_FACTOR = (short)(0);
			public const short PREFER_MIN_FACTOR = (short)((- 1));
			public const short PREFER_MAX_FACTOR = (short)((- 99));
			/// <summary>
			/// These indices run 0 to 6 in the same order as ERR_AVOID_FAILED_TOLLWAY to
			/// ERR_AVOID_FAILED_PA_C, so each error code equals -110 minus the index. For example,
			/// PAF_FERRY (2) gives -112, which is ERR_AVOID_FAILED_FERRY.
			/// </summary>
			public const sbyte PAF_TOLLWAY = (sbyte)(0);
			public const sbyte PAF_HIGHWAY = (sbyte)(1);
			public const sbyte PAF_FERRY = (sbyte)(2);
			public const sbyte PAF_UNPAVED = (sbyte)(3);
			public const sbyte PAF_PA_A = (sbyte)(4);
			public const sbyte PAF_PA_B = (sbyte)(5);
			public const sbyte PAF_PA_C = (sbyte)(6);
			/// <summary>
			/// Keys 1 to 3 take string values, not bool. These strings match what .NET's
			/// bool.ToString returns, so true.ToString() yields PT_SUGGEST_VALUE_TRUE.
			/// </summary>
			public const short PT_SUGGEST_BUSES_KEY = (short)(1);
			public const short PT_SUGGEST_METRO_KEY = (short)(2);
			public const short PT_SUGGEST_TRAIN_KEY = (short)(3);
			public const string PT_SUGGEST_VALUE_TRUE = "True";
			public const string PT_SUGGEST_VALUE_FALSE = "False";
			/// <summary>
			/// 11 is also EPK_CELL_ID_PRIVACY_DECLINE. The two belong to separate key families, so
			/// a key must be read together with the family it came in.
			/// </summary>
			public const short EXTRA_REQ_PARAM_PROMOTION_CODE = (short)(11);
			/// <summary>
			/// EPK keys shown run from 1 to 29 with gaps: 12, 21, 22, 24, 25, 26 and 28 are not
			/// declared here.
			/// </summary>
			public const short EPK_ACTIVATION_SCREEN_TEXT = (short)(1);
			public const short EPK_UPGRADE_SCREEN_TEXT_TIER_1 = (short)(2);
			public const short EPK_UPGRADE_SCREEN_SUPPORT_NUMBER = (short)(3);
			public const short EPK_UPGRADE_SCREEN_SUPPORT_URL = (short)(4);
			public const short EPK_CALL_IN_ADDRESS_PHONE = (short)(5);
			public const short EPK_ENABLE_CALL_IN_ADDRESS = (short)(6);
			public const short EPK_USE_SUPPORT_TEXT_FROM_SERVER = (short)(7);
			public const short EPK_CELL_ID_PRIVACY_SMS_NUMBER = (short)(8);
			public const short EPK_CELL_ID_PRIVACY_TEXT = (short)(9);
			public const short EPK_CELL_ID_PRIVACY_ACCEPT = (short)(10);
			public const short EPK_CELL_ID_PRIVACY_DECLINE = (short)(11);
			public const short EPK_UPGRADE_BY_URL = (short)(13);
			public const short EPK_DEFAULT_UNITS = (short)(14);
			public const short EPK_DEFAULT_COUNTRY = (short)(15);
			public const short EPK_REGISTRATION_CONFIRM = (short)(16);
			public const short EPK_UNREGISTER_NOT_SUPPORTED = (short)(17);
			public const short EPK_ACE_SERVER_URL = (short)(18);
			public const short EPK_ACE_BILLING_ID = (short)(19);
			public const short EPK_CALL_IN_ADDRESS_PHONE_CELLCOM = (short)(20);
			public const short EPK_MSISDN_PROVIDER_URL = (short)(23);
			public const short EPK_CELL_ID_PRIVACY_TEXT_OUK = (short)(27);
			public const short EPK_GO_TO_URL_FROM_TIER1_SCREEN = (short)(29);
			/// <summary>
			/// Six consecutive values, 0 to 5, so a single field holds exactly one of these states
			/// at a time.
			/// </summary>
			public const sbyte TS_TRAFFIC_ON_ROUTE = (sbyte)(0);
			public const sbyte TS_NO_TRAFFIC_ON_ROUTE = (sbyte)(1);
			public const sbyte TS_TRAFFIC_DISABLED = (sbyte)(2);
			public const sbyte TS_NO_SERVICE_IN_AREA = (sbyte)(3);
			public const sbyte TS_NO_SUBSCRIPTION_FOR_AREA = (sbyte)(4);
			public const sbyte TS_TRAFFIC_CURRENTLY_UNAVAILABLE = (sbyte)(5);
			/// <summary>
			/// Each value is a single bit, 1, 2 or 4, so OR-ed values stay separable. For example,
			/// 5 is RU_ROUTE_UPDATE together with RU_CHANGE_ROUTE.
			/// </summary>
			public const sbyte RU_ROUTE_UPDATE = (sbyte)(1);
			public const sbyte RU_ALTERNATIVE_ROUTE = (sbyte)(2);
			public const sbyte RU_CHANGE_ROUTE = (sbyte)(4);
			/// <summary>
			/// TU_NO_CHANGE (0) is the empty mask, and the other three are separate bits. For
			/// example, 3 means TU_TRAFFIC plus TU_SPEED_CAM, and 7 means all three.
			/// </summary>
			public const int TU_NO_CHANGE = 0;
			public const int TU_TRAFFIC = 1;
			public const int TU_SPEED_CAM = 2;
			public const int TU_SOUND = 4;
			/// <summary>
			/// CRR_ values start at 1, so 0 is not one of the named values.
			/// </summary>
			public const sbyte CRR_UNSPECIFIED = (sbyte)(1);
			public const sbyte CRR_TRAFFIC = (sbyte)(2);
			/// <summary>
			/// RAF_CURRENT_ROUTE is the only RAF_ value declared.
			/// </summary>
			public const sbyte RAF_CURRENT_ROUTE = (sbyte)(1);
		}
	}
}
