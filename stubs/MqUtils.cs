// Stand-in for Census's MqUtilsNET and MqCenUtilsNET, which are the maker's and can't be had.
// Its Decrypt is Base64 of UTF-8, not the maker's cipher.
using System;
using System.Text;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public static void LogError(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }

    public class MqException : Exception
    {
        MqException(Exception inner) : base(inner.Message, inner) { }

        public static MqException Wrap(Exception ex)
        {
            return ex as MqException ?? new MqException(ex);
        }
    }
}

namespace MqCenUtilsNET
{
    public static class MqCenUtils
    {
        public static string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        public static object GetObjectFromArray(Array values, Array names, object key)
        {
            int i = Array.IndexOf(names, key);
            return i < 0 ? null : values.GetValue(i);
        }
    }
}
