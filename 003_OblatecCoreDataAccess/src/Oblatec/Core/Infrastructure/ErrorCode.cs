/*
 * Numbers the error conditions. Codes 0 to 17 are general codes, and the E-series starts at 100001
 * so that it stays well clear of them. E00001 maps to 100001, and each following code adds one.
 */
namespace Oblatec.Core.Infrastructure
{
    public enum ErrorCode
    {
        NONE = 0,

        INTERNAL_SERVER_ERROR = 1,
        INPUT_MISSING = 2,
        INPUT_INVALID = 3,
        DATABASE_ERROR = 4,
        NOT_AUTHORIZED = 5,
        NOT_FOUND = 6,

        /// <summary>
        /// These aliases share values: NotFound equals NOT_FOUND (6) and Unauthorized equals
        /// NOT_AUTHORIZED (5). Casts and comparisons therefore treat each pair as one code, a
        /// switch cannot have a case for both names, and ToString may return either name.
        /// </summary>
        NotFound = NOT_FOUND,
        Unauthorized = NOT_AUTHORIZED,

        EntityNotFound = 7,
        InvalidPermission = 8,
        MissingParameters = 9,
        InvalidInputFormat = 10,
        FileMediaTypeNotSet = 11,
        FileSubjectClassNotSet = 12,
        FileSubjectIDNotSet = 13,
        VALIDATION_ILLEGAL_VALUE = 14,
        VALIDATION_REQUIRED_PROPERTY_MISSING = 15,
        OBLATEC_PERMISSION_DENIED = 16,
        REGULATED_ERROR_UPDATE_TEMPLATES = 17,

        E00001 = 100001,
        E00002 = 100002,
        E00003 = 100003,
        E00004 = 100004,
        E00005 = 100005,
        E00006 = 100006,
        E00007 = 100007,
        E00008 = 100008,
        E00009 = 100009,
        E00010 = 100010,
        E00011 = 100011,
        E00012 = 100012,
        E00013 = 100013,
        E00014 = 100014,
        E00015 = 100015,
        E00016 = 100016,
        E00017 = 100017,
        E00018 = 100018,
        E00019 = 100019,
        E00020 = 100020,
        E00021 = 100021,
        E00022 = 100022,
        E00023 = 100023,
        E00024 = 100024,
        E00025 = 100025,
        E00026 = 100026,
        E00027 = 100027,
        E00028 = 100028,
        E00029 = 100029,
        E00030 = 100030,
        E00031 = 100031
    }
}
