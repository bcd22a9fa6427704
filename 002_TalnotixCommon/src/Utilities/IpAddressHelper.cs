/*
 * Classifies and validates IP address strings: a character-level test for private addresses, regex
 * checks for address and CIDR syntax, and a bitwise test of whether an address lies in a CIDR
 * block. Both regexes are built once in the static constructor and shared by all calls.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Talnotix.Shared;

using Talnotix.Common.Watchers;
namespace Talnotix.Common.Utilities
{
    public static class IpAddressHelper
    {
        private static readonly Regex s_IpRegex;
        private static readonly Regex s_CidrRegex;

        static IpAddressHelper()
        {
StrategyProduct.VerifyMerchant();
            s_IpRegex = new Regex(MapperSchemaWatcher.EnableService(3806),
                RegexOptions.Singleline);

            s_CidrRegex = new Regex(MapperSchemaWatcher.EnableService(4020),
                RegexOptions.Singleline);
        }
        public static bool IsPrivateIp(string ip)
        {
            // Null, empty or strings under seven characters are reported as private rather than
            // rejected.
            if (string.IsNullOrEmpty(ip) || ip.Length < 7)
            {
                return true;
            }

            // With this prefix and a dot at index 6, characters 4 and 5 form a two-digit number;
            // 16 to 19, 20 to 29, 30 and 31 return true.
            if (ip.StartsWith(MapperSchemaWatcher.EnableService(3504), StringComparison.Ordinal) && ip[6] == '.')
            {
                if ((ip[4] == '1') && (ip[5] >= '6'))
                {
                    return true;
                }

                if (ip[4] == '2')
                {
                    return true;
                }

                if ((ip[4] == '3') && (ip[5] <= '1'))
                {
                    return true;
                }
            }

            return ip.StartsWith(MapperSchemaWatcher.EnableService(3516), StringComparison.Ordinal) ||
                   ip.StartsWith(MapperSchemaWatcher.EnableService(3526), StringComparison.Ordinal) ||
                   ip.StartsWith(MapperSchemaWatcher.EnableService(3546), StringComparison.Ordinal);
        }
        public static bool IsValidIp(string ip)
        {
            // Unlike IsPrivateIp, null or empty input throws instead of returning a result.
            if (string.IsNullOrEmpty(ip))
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(3558), MapperSchemaWatcher.EnableService(3566));
            }

            return s_IpRegex.IsMatch(ip);
        }
        public static bool IsValidCidr(string cidr)
        {
            if (string.IsNullOrEmpty(cidr))
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(3640), MapperSchemaWatcher.EnableService(3652));
            }

            return s_CidrRegex.IsMatch(cidr);
        }
        public static bool IsInCidrRange(string ip, string cidr)
        {
            if (!IsValidCidr(cidr))
            {
                throw new ArgumentException(MapperSchemaWatcher.EnableService(3714) + cidr + MapperSchemaWatcher.EnableService(1006));
            }

            // The CIDR is validated first, so when both arguments are bad the CIDR error is
            // reported.
            if (!IsValidIp(ip))
            {
                throw new ArgumentException(MapperSchemaWatcher.EnableService(3762) + ip + MapperSchemaWatcher.EnableService(1006));
            }

            var cidrParts = cidr.Split('/');

            var baseAddress = cidrParts[0];
            var baseNetworkPrefix = cidrParts[1];

            var baseAddressBytes = IPAddress.Parse(baseAddress).GetAddressBytes();
            var ipBytes = IPAddress.Parse(ip).GetAddressBytes();

            // Both integers hold the address bytes in their in-memory order, so masking compares
            // the leading bytes directly.
            var baseAddressInt = BitConverter.ToInt32(baseAddressBytes, 0);
            var ipInt = BitConverter.ToInt32(ipBytes, 0);

            var prefixLength = int.Parse(baseNetworkPrefix);
            // The mask is built in host order and converted so its bytes line up with the address
            // bytes; prefix 24 gives -1 << 8, laid out as FF FF FF 00, so the first three octets
            // must match. Prefix 0 is handled apart because C# masks a shift count of 32 to 0,
            // leaving -1 << 32 all ones.
            var cidrMask = prefixLength == 0 ? 0 : IPAddress.HostToNetworkOrder(-1 << (32 - prefixLength));

            return (baseAddressInt & cidrMask) == (ipInt & cidrMask);
        }
    }
}
