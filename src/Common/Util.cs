/*
 * Static helpers for UTF-8 conversion, Unix-epoch timestamps, simple input checks, and mapping
 * RestResultCode values to user-facing messages. Each method is independent and keeps no state.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Net.Mail;
using SignInvoice.Common;

namespace SignInvoice.Common
{
    public static class Util
    {
        public static Byte[] GetUTF8Bytes(String s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        public static String GetUTF8String(Byte[] bytes, Int32 index = 0, Int32 length = Int32.MaxValue)
        {
            // Clamps length to the bytes left after index; for a 10-byte array with index 4 and
            // the default length, 6 bytes are decoded.
            return Encoding.UTF8.GetString(bytes, index, length < bytes.Length - index ? length : bytes.Length - index);
        }

        public static long GetCurrentUtcTimeStamp()
        {
            var originDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Whole seconds since 1970-01-01 UTC, truncated by the cast.
            return (long)DateTime.UtcNow.Subtract(originDate).TotalSeconds;
        }

        public static long ConvertUtcTimeStamp(DateTime date)
        {
            // Returns milliseconds, not seconds like GetCurrentUtcTimeStamp; a DateTime of
            // Unspecified kind is treated as local time by ToUniversalTime.
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static bool IsGreaterThanZero(long? number)
        {
            return number != null && number > 0;
        }

        public static bool IsEmail(string str)
        {
            try
            {
                var addr = new MailAddress(str);
                // MailAddress accepts forms such as a display name followed by an address in angle
                // brackets, but then Address differs from the input and the result is false. Null,
                // empty or unparsable input throws and also gives false.
                return addr.Address == str;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsOverLength(string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }
            // Returns true for null or empty input and for any string of at most maxLength
            // characters; longer strings give false.
            return str.Length <= maxLength;
        }



        public static bool IsLessThanCurrentDay(DateTime? datetime)
        {
            if (datetime == null)
            {
                return true;
            }
            var curentDate = DateTime.UtcNow.Date;
            // A null date counts as earlier than today; the date part is compared with the current
            // UTC date without converting datetime's own kind.
            return datetime.Value.Date < curentDate;
        }


        /// <summary>
        /// Maps an API result code to a Vietnamese message for the user; both token codes share one
        /// message, and any code not listed gets the generic message.
        /// </summary>
        public static string GetErrorMessageWhenCallAPI(RestResultCode code)
        {
            string message = string.Empty;
            switch (code)
            {
                case RestResultCode.SessionEnded:
                    message = "Tài khoản của quý khách đã hết hạn, Vui lòng đăng nhập lại";
                    break;
                case RestResultCode.LoginFailed:
                    message = "Tên đăng nhập hoặc mật khẩu không hợp lệ";
                    break;
                case RestResultCode.InvoiceNotFound:
                    message = "Không tìm thấy dữ liệu phát hành hóa đơn";
                    break;
                case RestResultCode.TokenNotFound:
                case RestResultCode.TokenNotAuthencation:
                    message = "Không tìm thấy thiết bị chứ ký số, vui lòng kiểm tra lại thiết bị";
                    break;
                default:
                    message = "Đã có lỗi, vui lòng liên hệ với quản trị viên";
                    break;
            }
            return message;
        }
    }
}
