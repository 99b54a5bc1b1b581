/*
 * Renders FlexLM license structures as license-file text. formatLicenseLine writes a SERVER and
 * VENDOR line for each entry in the server list. It then writes one FEATURE, INCREMENT or UPGRADE
 * line, with optional attributes each continued on its own line after nodePrefix.
 * formatKeyAndValue turns each host-id entry into text, and formatFlexAttrString adds optional
 * quoted attributes. The AppendArgument overloads add a space-led value, writing "null" for a null
 * native string.
 */
using System;
using System.Text;
using Keysight.Ccl.Licensing.Api.Full;

namespace Keysight.Ccl.Licensing
{
    public partial class AgilentFlexLMLicenseProviderCli
    {
        #region private variables
        private readonly string deviceLicensesSearchPath;
        /// <summary>
        /// A space, a backslash, CRLF and a tab, so each attribute continues the current line on a
        /// new indented line, e.g. " \" then newline, tab, ISSUER="x".
        /// </summary>
        private const string nodePrefix = @" \" + "\r\n\t";
        #endregion
        #region formatting
        /// <summary>Formats a specific LC_USERINFO into a readable string.</summary>
        /// <param name="ui">The LC_USERINFO item to format.</param>
        /// <returns>A string describing the LC_USERINFO item, or null if there is none.</returns>
        private static unsafe string formatKeyAndValue(LC_USERINFO_PTR ui)
        {
            // A null entry yields null, and StringBuilder.Append of a null string adds nothing.
            if (ui == null)
                return null;

            switch ((FLEXLM.enum_lc_userinfo_type)ui.type)
            {
                case FLEXLM.enum_lc_userinfo_type.LM_UI_ETHERNET:
                    // Six address bytes, each as two lowercase hex digits with no separators;
                    // bytes 0, 26 and 255 give "00", "1a" and "ff".
                    return string.Format(@"{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}",
                        ui.value.ethernet.id[0], ui.value.ethernet.id[1], ui.value.ethernet.id[2], ui.value.ethernet.id[3], ui.value.ethernet.id[4], ui.value.ethernet.id[5]);
                case FLEXLM.enum_lc_userinfo_type.LM_UI_ANY:
                    return @"ANY";
                case FLEXLM.enum_lc_userinfo_type.LM_UI_USER:
                    return string.Format(@"USER={0}", FLEXLM.fromNative(ui.value.user_display));
                case FLEXLM.enum_lc_userinfo_type.LM_UI_DISPLAY:
                    return string.Format(@"DISPLAY={0}", FLEXLM.fromNative(ui.value.user_display));
                case FLEXLM.enum_lc_userinfo_type.LM_UI_INTERNET:
                    return string.Format(@"HOSTNAME={0}", FLEXLM.fromNative(ui.value.internet.name));
                case FLEXLM.enum_lc_userinfo_type.LM_UI_FLEXKEY:
                    return string.Format(@"ID={0}", FLEXLM.fromNative(ui.value.id.text));
                case FLEXLM.enum_lc_userinfo_type.LM_UI_DISK_SERIAL_NUM:
                    // x8 pads to eight lowercase hex digits, so 0x1234 becomes "00001234".
                    return string.Format(@"DISK_SERIAL_NUM={0:x8}", ui.value.disk_serial_num.u);
                case FLEXLM.enum_lc_userinfo_type.LM_UI_INET_ADDR:
                    // Prints the numeric type code and reads the id.text member, the same output
                    // as the default branch.
                    return string.Format(@"type{0}={1}", (short)ui.type, FLEXLM.fromNative(ui.value.id.text));

                case FLEXLM.enum_lc_userinfo_type.LM_UI_DEMO:
                    return @"DEMO";


                // The subscription, regex and custom cases all print their own key and text
                // members as key=text.
                case FLEXLM.enum_lc_userinfo_type.LM_UI_SUBSCRIPTION:
                    return string.Format(@"{0}={1}", FLEXLM.fromNative(ui.value.subscription.key), FLEXLM.fromNative(ui.value.subscription.text));
                case FLEXLM.enum_lc_userinfo_type.LM_UI_REGEX_STR:
                    return string.Format(@"{0}={1}", FLEXLM.fromNative(ui.value.regex.key), FLEXLM.fromNative(ui.value.regex.text));
                case FLEXLM.enum_lc_userinfo_type.LM_UI_CUSTOM:
                    return string.Format(@"{0}={1}", FLEXLM.fromNative(ui.value.custom.key), FLEXLM.fromNative(ui.value.custom.text));
                default:
                    // An unrecognised type prints "type" plus its numeric code, so code 42 gives
                    // "type42=" followed by the id text.
                    return string.Format(@"type{0}={1}", (short)ui.type, FLEXLM.fromNative(ui.value.id.text));
            }
        }

        /// <summary>Formats a LICENSE_INFO into a readable string containing all of the properties.</summary>
        /// <param name="lip">The LICENSE_INFO to format.</param>
        /// <returns>A string describing the specified license.</returns>
        private static unsafe string formatLicenseLine(LICENSE_INFO_PTR lip)
        {
            var s = new StringBuilder();

            // Server lines appear only when num_servers or nodelocked_alt is nonzero. The list is
            // walked through next until null, and every server repeats the same VENDOR line.
            if (lip.num_servers != 0 || lip.nodelocked_alt != 0)
            {
                unsafe
                {
                    SERVER_STAT_PTR server = lip.server;
                    while (server != null)
                    {
                        // A negative version prints as empty, which leaves a trailing space after
                        // the host id.
                        var version = (server.version < 0) ? string.Empty : server.version.ToString();

                        s.AppendFormat(@"SERVER {0} {1} {2}", FLEXLM.fromNative(server.name), formatKeyAndValue(server.hostid), version);
                        s.AppendLine();
                        s.AppendLine(@"VENDOR " + lip.vendorString);

                        server = server.next;
                    }
                }
            }
            FEATURE_PTR f;
            // The line type picks the keyword and the feature struct; UPGRADE reads the increment
            // member like INCREMENT. Any other type writes a comment line and returns early,
            // without feature fields.
            switch (lip.type)
            {
                case FLEXLM.LM_CF_IS_LICENSE:
                    s.Append(@"FEATURE");
                    f = lip.feature;
                    break;
                case FLEXLM.LM_CF_IS_INCREMENT:
                    s.Append(@"INCREMENT");
                    f = lip.increment;
                    break;
                case FLEXLM.LM_CF_IS_UPGRADE:
                    s.Append(@"UPGRADE");
                    f = lip.increment;
                    break;
                default:
                    s.AppendFormat(@"# Unsupported line type {0}", (short)lip.type);
                    s.AppendLine();
                    return s.ToString();
            }

            s.AppendFormat(@" {0}", FLEXLM.fromNative(f.code));
            s.AppendFormat(@" {0}", FLEXLM.fromNative(f.vendor));

            // The extra feature name is written only when the feature struct's own type is
            // UPGRADE, not the line type.
            if (f.type == FLEXLM.LM_CF_IS_UPGRADE)
                s.AppendFormat(@" {0}", FLEXLM.fromNative(f.feature));

            s.AppendFormat(@" {0}", FLEXLM.fromNative(f.version));
            s.AppendFormat(@" {0}", FLEXLM.fromNative(f.expiry_date.text));
            s.AppendFormat(@" {0}", f.num_licenses);

            // All host-id entries go into one quoted HOSTID attribute, separated by single spaces;
            // two entries ANY and DEMO give HOSTID="ANY DEMO".
            if (f.user_info != null)
            {
                s.Append(nodePrefix + @"HOSTID=" + '"');
                bool isFirstKey = true;
                ////////////////////////////////////////////////////////////////////////////////
                for (LC_USERINFO_PTR ui = f.user_info; ui != null; ui = ui.next)
                {
                    if (!isFirstKey)
                        s.Append(' ');
                    s.Append(formatKeyAndValue(ui));
                    isFirstKey = false;
                }
                s.Append(@"""");
                ////////////////////////////////////////////////////////////////////////////////
            }
            formatFlexAttrString(s, @"ISSUER", f.issuer);
            formatFlexAttrString(s, @"NOTICE", f.notice);
            formatFlexAttrString(s, @"SN", f.license_key);

            // TS_OK is a bare flag taken from the metering bitmask, with no value.
            if (((uint)f.lc_attr.metering & FLEXLM.LM_CF_IS_TS_OK) != 0)
            {
                s.Append(nodePrefix + @"TS_OK");
            }

            // SIGN is written last, then the line terminator ends the whole entry.
            formatFlexAttrString(s, @"SIGN", f.sign);

            s.AppendLine();

            return s.ToString();

        }
        private static void AppendArgument(StringBuilder sb, int i)
        {
            sb.AppendFormat(@" {0}", i);
        }

        /// <summary>
        /// A null native pointer is written as the literal text null instead of being converted.
        /// </summary>
        private static unsafe void AppendArgument(StringBuilder sb, sbyte* s)
        {
            string t;

            if (s == null)
                t = @"null";
            else
                t = FLEXLM.fromNative(s);

            sb.AppendFormat(@" {0}", t);
        }
        /// <summary>Formats a String type license value for licensing within the FLEXLM package.</summary>
        /// <param name="name">The name of the licensing field you're defining.</param>
        /// <param name="value">The value of the licensing field you're defining.</param>
        private static unsafe void formatFlexAttrString(StringBuilder s, string name, sbyte* value)
        {
            // A null value omits the attribute entirely, including its continuation prefix.
            if (value != null)
                s.AppendFormat(nodePrefix + @"{0}=""{1}""", name, FLEXLM.fromNative(value));
        }
        #endregion
    }
}
