using System;
using System.Security.Cryptography;
using System.Text;

namespace Ncst.Core
{
    /// <summary>
    /// 动态密码校验：每 15 分钟一期，密码由管理员按当期发放。
    /// 当期密码 = 以内置密钥对期号做 HMAC，取 6 位数字；只接受 now 所在这一期的密码。
    /// </summary>
    public static class DynamicPassword
    {
        private const int PeriodMinutes = 15;
        private static readonly byte[] Secret = Encoding.UTF8.GetBytes("Ncst·新机快速设置工具·动态密码门禁");

        public static bool Verify(string input, DateTime now)
        {
            if (string.IsNullOrEmpty(input)) return false;
            // The period number counts 15-minute steps since 1970 in UTC, so the local time zone
            // of the machine does not shift the period.
            long period = (long)(now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMinutes / PeriodMinutes;
            return input == CodeOf(period);
        }

        private static string CodeOf(long period)
        {
            using (var h = new HMACSHA256(Secret))
            {
                byte[] d = h.ComputeHash(BitConverter.GetBytes(period));
                uint n = BitConverter.ToUInt32(d, 0) % 1000000;
                return n.ToString("D6");
            }
        }
    }
}
