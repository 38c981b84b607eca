/*
 * Defines TLink message-type names as string constants, grouped by prefix. The message classes
 * pass some of these same strings as literals to generateTLinkMessage, such as "NAV_GPS" and
 * "INF_STATUS1", so a constant and its matching literal must stay equal.
 */
namespace Sydalix.Util.TrakerLibrary.TLink
{
    /// <summary>
    /// Holds only const fields. C# copies const values into each compiled caller, so changing a
    /// value requires rebuilding every dependent assembly.
    /// </summary>
    public class TLinkCommand
    {
        /// <summary>
        /// The CFG_ group names configuration messages. CFGReportPeriod builds its message with the
        /// literal "CFG_REPORT_PERIOD", which is the value of CFG_REPORT_PERIOD.
        /// </summary>
        public const string CFG_PRIMARY_IP = "CFG_PRIMARY_IP";
        public const string CFG_OPEN_PORT1 = "CFG_OPEN_PORT1";
        public const string CFG_GPRS_APN1 = "CFG_GPRS_APN1";
        public const string CFG_GPRS_USR1 = "CFG_GPRS_USR1";
        public const string CFG_GPRS_PASS1 = "CFG_GPRS_PASS1";
        public const string CFG_SERIAL_NUMBER = "CFG_SERIAL_NUMBER";
        public const string CFG_MODEL = "CFG_MODEL";
        public const string CFG_REPORT_PERIOD = "CFG_REPORT_PERIOD";
        public const string CFG_SAMPLING_PERIOD = "CFG_SAMPLING_PERIOD";
        public const string CFG_GEOZONE_GET = "CFG_GEOZONE_GET";
        public const string CFG_GEOZONE_UNION = "CFG_GEOZONE_UNION ";
        public const string CFG_GEOZONE_SET = "CFG_GEOZONE_SET";
        public const string CFG_SAT_MSG_SEND = "CFG_SAT_MSG_SEND";
        public const string CFG_SAT_TYPE = "CFG_SAT_TYPE";
        public const string CFG_MSG_SEND = "CFG_MSG_SEND";
        public const string CFG_GSM_STOP_REPORT_PERIOD = "CFG_GSM_STOP_REPORT_PERIOD";
        public const string CFG_LOCK = "CFG_LOCK";
        public const string CFG_ACTIVATE = "CFG_ACTIVATE";
        public const string CFG_SAT_REPORT_PERIOD = "CFG_SAT_REPORT_PERIOD";
        public const string CFG_ERASE_ALL = "CFG_ERASE_ALL";
        public const string CFG_SAT_RETRY_PERIOD = "CFG_SAT_RETRY_PERIOD";
        public const string CFG_LOW_VOLTAGE_ALARM = "CFG_LOW_VOLTAGE_ALARM";
        public const string CFG_HIGH_VOLTAGE_ALARM = "CFG_HIGH_VOLTAGE_ALARM";
        public const string CFG_POWER_SUPPLY_ALARM = "CFG_POWER_SUPPLY_ALARM";
        public const string CFG_PDSC_FUNCTION = "CFG_PDSC_FUNCTION";
        public const string CFG_POWER_SUPPLY_STABLE_TIME = "CFG_POWER_SUPPLY_STABLE_TIME";
        public const string CFG_SAT_STOP_REPORT_PERIOD = "CFG_SAT_STOP_REPORT_PERIOD";
        public const string CFG_STDBY_SETUP = "CFG_STDBY_SETUP";
        public const string CFG_SAT_DOUBLING_MSG = "CFG_SAT_DOUBLING_MSG";
        /// <summary>
        /// CFG_SSA_QUERYEVENT and the SSA_QUERYEVENT constant further down hold different strings,
        /// so the prefix matters when comparing names.
        /// </summary>
        public const string CFG_SSA_QUERYEVENT = "CFG_SSA_QUERYEVENT";
        public const string CFG_DGPS = "CFG_DGPS";
        public const string CFG_AGPS = "CFG_AGPS";
        public const string CFG_SAT_BACKUP_MSG = "CFG_SAT_BACKUP_MSG";
        public const string CFG_SAT_IMEI = "CFG_SAT_IMEI";
        public const string CFG_PWRSTATE_SET = "CFG_PWRSTATE_SET";
        public const string CFG_PWRSTATE_GET = "CFG_PWRSTATE_GET";
        public const string CFG_PWRSTATE_II = "CFG_PWRSTATE_II";
        public const string CFG_FS_ERRORS = "CFG_FS_ERRORS";
        public const string CFG_NONE = "CFG_NONE";
        /// <summary>
        /// NAV_GPS is the name NavGPS passes when it builds an outgoing message.
        /// </summary>
        public const string NAV_GPS = "NAV_GPS";
        public const string INF_MODEM = "INF_MODEM";
        /// <summary>
        /// INF_STATUS1 and INF_STATUS2 are the names used by InfStatus1 and InfStatus2; InfStatus2
        /// passes its name through InfStatus1's string constructor.
        /// </summary>
        public const string INF_STATUS1 = "INF_STATUS1";
        public const string INF_STATUS2 = "INF_STATUS2";
        public const string INF_BUFFER_REQUEST = "INF_BUFFER_REQUEST";
        public const string INF_BUFFER_RESPONSE = "INF_BUFFER_RESPONSE";
        /// <summary>
        /// INF_TLINK_VERSION is the name InfTLinkVersion passes for outgoing messages.
        /// </summary>
        public const string INF_TLINK_VERSION = "INF_TLINK_VERSION";
        public const string INF_CLEAR_BUFFER = "INF_CLEAR_BUFFER";
        public const string INF_MEMORY_DUMP_REQUEST = "INF_MEMORY_DUMP_REQUEST";
        public const string INF_MEMORY_DUMP_RESPONSE = "INF_MEMORY_DUMP_RESPONSE";
        /// <summary>
        /// The FRW_ names form their own group, though FRW_WRITE_CONFIG is declared further down,
        /// apart from the rest.
        /// </summary>
        public const string FRW_UPGRADE = "FRW_UPGRADE";
        public const string FRW_UPGRADE_P2P = "FRW_UPGRADE_P2P";
        public const string FRW_VERSION = "FRW_VERSION";
        public const string FRW_P2P_BLOCK_SIZE = "FRW_P2P_BLOCK_SIZE";
        public const string FRW_P2P_GET_IMAGE = "FRW_P2P_GET_IMAGE";
        public const string FRW_P2P_SET_ACTIVE_IMAGE = "FRW_P2P_SET_ACTIVE_IMAGE";
        public const string FRW_RESET = "FRW_RESET";
        public const string FRW_FLASH_ERASE_ALL = "FRW_FLASH_ERASE_ALL";
        public const string FRW_FORCE_DOWNGRADE = "FRW_FORCE_DOWNGRADE";
        /// <summary>
        /// ACK_ names; ACK_ASBTN_ACK is a different value from ASSIST_BTN_ACK_L1 and
        /// ASSIST_BTN_ACK_L2 below.
        /// </summary>
        public const string ACK_ACK = "ACK_ACK";
        public const string ACK_NACK = "ACK_NACK";
        public const string ACK_ASBTN_ACK = "ACK_ASBTN_ACK";
        /// <summary>
        /// The POLL_ names are plain strings; nothing here ties them to the numeric frame built by
        /// TLinkBuilder.Poll.
        /// </summary>
        public const string POLL_NAV_DATA = "POLL_NAV_DATA";
        public const string POLL_HISTORY = "POLL_HISTORY";
        public const string POLL_DIAG = "POLL_DIAG";
        /// <summary>
        /// IO_ names, including a variant of IO_SETUP_SET for two outputs.
        /// </summary>
        public const string IO_SETUP_REQUEST = "IO_SETUP_REQUEST";
        public const string IO_SETUP_SET = "IO_SETUP_SET";
        public const string IO_SETUP_SET_FOR_2_OUTPUTS = "IO_SETUP_SET_FOR_2_OUTPUTS";
        public const string IO_SET_OUT = "IO_SET_OUT";
        public const string IO_READ_IO = "IO_READ_IO";
        /// <summary>
        /// SYS_ names; SYS_STDBY is a different value from CFG_STDBY_SETUP.
        /// </summary>
        public const string SYS_HALT = "SYS_HALT";
        public const string SYS_STDBY = "SYS_STDBY";
        public const string SYS_CLEAR_FS = "SYS_CLEAR_FS";
        public const string NST_CMD = "NST_CMD";
        public const string SSA_QUERYGPS = "SSA_QUERYGPS";
        public const string SSA_EVENT = "SSA_EVENT";
        public const string SSA_QUERYEVENT = "SSA_QUERYEVENT";
        /// <summary>
        /// FES_ names come in request and reply pairs for several operations, such as FES_FILE with
        /// FES_FILE_REPLY and FES_STATUS with FES_STATUS_REPLY.
        /// </summary>
        public const string FES_FILE = "FES_FILE";
        public const string FES_FILE_REPLY = "FES_FILE_REPLY";
        public const string FES_DATA = "FES_DATA";
        public const string FES_TX = "FES_TX";
        public const string FES_RX = "FES_RX";
        public const string FES_FINDFILE = "FES_FINDFILE";
        public const string FES_FINDFILE_RESPONSE = "FES_FINDFILE_RESPONSE";
        public const string FES_DELETE = "FES_DELETE";
        public const string FES_CLEAR_MEM = "FES_CLEAR_MEM";
        public const string FES_STATUS = "FES_STATUS";
        public const string FES_STATUS_REPLY = "FES_STATUS_REPLY";
        public const string FES_MEMORY_INFO = "FES_MEMORY_INFO";
        /// <summary>
        /// The TDS_ names pair an acknowledgement with a data message.
        /// </summary>
        public const string TDS_FILE_ACK = "TDS_FILE_ACK";
        public const string TDS_FILE_DATA = "TDS_FILE_DATA";
        public const string FRW_WRITE_CONFIG = "FRW_WRITE_CONFIG";
        public const string ASSIST_BTN_ACK_L1 = "ASSIST_BTN_ACK_L1";
        public const string ASSIST_BTN_ACK_L2 = "ASSIST_BTN_ACK_L2";
        /// <summary>
        /// The SSAS_ names are distinct from the SSA_ group above, despite the shared letters.
        /// </summary>
        public const string SSAS_CONFIRMATION = "SSAS_CONFIRMATION";
        public const string SSAS_POLL = "SSAS_POLL";
        /// <summary>
        /// SET_PWD and CFG_SET_PWD hold different strings, so the prefix decides which one matches.
        /// </summary>
        public const string SET_PWD = "SET_PWD";
        public const string CFG_SET_PWD = "CFG_SET_PWD";
    }
}
