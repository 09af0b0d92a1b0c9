/*
 * Defines two enums of outcome codes. ResultSignInvoice reports how signing an invoice ended: it
 * succeeded, signing failed, or printing failed. RestResultCode lists the result codes carried in
 * REST API responses. RestApiService compares these codes with NoError and passes them back to its
 * callers.
 */
namespace SignInvoice.Common
{
    /// <summary>
    /// The values start at 1, so default(ResultSignInvoice), which is 0, matches no named outcome.
    /// </summary>
    public enum ResultSignInvoice {
        Sucessfull = 1,
        SignError = 2,
        PrintError = 3
    }
    public enum RestResultCode
    {
        NoError = 1,
        UnknownError = 2,
        NotEnoughPermission = 3,
        SessionEnded = 4,
        SessionAlive = 5,
        NotModified = 6,
        WaitNextRequest = 7,
        TokenOverwrite = 10,
        AdminLoginFailed = 1001,
        AdminIsDisabled = 1002,
        AdminIsEmpty = 1003,
        AdminTokenIsEmpty = 1004,
        AdminTokenInvalid = 1005,
        FileNotFound = 1006,
        ReadWriteFileError = 1007,

        LoginFailed = 2001,
        AccountIsDisabled = 2002,
        OperatorIsEmpty = 2003,
        OperatorUserPassInvalid = 2004,
        OperatorTokenInvalid = 2005,
        OperatorNotFound = 2006,
        OperarorIdNotMatch = 2007,
        OperatorInvalid = 2008,
        OperatorConflictResourceUsername = 2009,
        OperatorEmailIsEmpty = 2010,
        OperatorEmailInvalid = 2011,
        OperatorBirthdayMoreThanCurrentDay = 2012,
        OperatorFullNameInvalid = 2013,
        OperatorSexInvalid = 2014,
        OperatorUserPassIsEmpty = 2015,
        OperatorConflictEmail = 2016,
        OperatorSexIsEmpty = 2017,
        OperatorBirthdayLessThanMinDate = 2018,

        ClientLoginFailed = 3001,
        ClientIsDisabled = 3002,
        ClientIsEmpty = 3003,
        ClientTokenIsEmpty = 3004,
        ClientTokenInvalid = 3005,
        ConflictResourceId = 3006,
        NotFoundResourceId = 3007,

        InternetNotConnecting = 6000,
        ApiRequestException = 6001,
        DownloadFileError = 5000,
        TokenNotFound = 5001,
        TokenNotAuthencation = 5002,
        InvoiceNotFound = 5003
    }
}
