// Stand-in for the FlexNet (FlexLM) client library that the licence provider calls, which cannot be had here.
// It holds only the members the provider uses and stands for a licence server that always refuses:
// a job can be made and its attributes set, but every checkout fails with an error naming the feature,
// and no licence is ever listed.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe class lc_job_data_PTR
{
    internal string licensePath;
    internal IntPtr error;
}

public class lc_handle_PTR
{
}

public unsafe class LC_USERINFO_PTR
{
    public short type;
    public LC_USERINFO_VALUE value;
    public LC_USERINFO_PTR next;
}

public unsafe struct LC_USERINFO_VALUE
{
    public LC_ETHERNET ethernet;
    public sbyte* user_display;
    public LC_NAME internet;
    public LC_TEXT id;
    public LC_SERIAL disk_serial_num;
    public LC_KEY_TEXT subscription;
    public LC_KEY_TEXT regex;
    public LC_KEY_TEXT custom;
}

public struct LC_ETHERNET { public byte[] id; }

public unsafe struct LC_NAME { public sbyte* name; }

public unsafe struct LC_TEXT { public sbyte* text; }

public struct LC_SERIAL { public uint u; }

public unsafe struct LC_KEY_TEXT { public sbyte* key; public sbyte* text; }

public struct LC_ATTR { public uint metering; }

public unsafe class FEATURE_PTR
{
    public int type;
    public sbyte* code;
    public sbyte* vendor;
    public sbyte* feature;
    public sbyte* version;
    public LC_TEXT expiry_date;
    public int num_licenses;
    public LC_USERINFO_PTR user_info;
    public sbyte* issuer;
    public sbyte* notice;
    public sbyte* license_key;
    public sbyte* sign;
    public LC_ATTR lc_attr;
}

public unsafe class SERVER_STAT_PTR
{
    public sbyte* name;
    public LC_USERINFO_PTR hostid;
    public int version;
    public SERVER_STAT_PTR next;
}

public class LICENSE_INFO_PTR
{
    /// <summary>Whether the licence is active, expired or pending (the provider's LicenseListKind flags).</summary>
    public int status;
    public int num_servers;
    public int nodelocked_alt;
    public SERVER_STAT_PTR server;
    public string vendorString;
    public int type;
    public FEATURE_PTR feature;
    public FEATURE_PTR increment;
}

public static unsafe class FLEXLM
{
    public enum LicenseStatus
    {
        SUCCESS = 0,
        REFUSED = -1,
    }

    public enum enum_lc_userinfo_type
    {
        LM_UI_ETHERNET = 1,
        LM_UI_ANY,
        LM_UI_USER,
        LM_UI_DISPLAY,
        LM_UI_INTERNET,
        LM_UI_FLEXKEY,
        LM_UI_DISK_SERIAL_NUM,
        LM_UI_INET_ADDR,
        LM_UI_DEMO,
        LM_UI_SUBSCRIPTION,
        LM_UI_REGEX_STR,
        LM_UI_CUSTOM,
    }

    public const int LM_CF_IS_LICENSE = 1;
    public const int LM_CF_IS_INCREMENT = 2;
    public const int LM_CF_IS_UPGRADE = 3;
    public const uint LM_CF_IS_TS_OK = 0x1;
    public const int LM_A_LICENSE_DEFAULT = 1;

    public static string fromNative(sbyte* text)
    {
        return Marshal.PtrToStringUTF8((IntPtr)text);
    }

    public static int lc_new_job(out lc_job_data_PTR job)
    {
        job = new lc_job_data_PTR();
        return (int)LicenseStatus.SUCCESS;
    }

    public static int lc_set_attr(lc_job_data_PTR job, int attr, sbyte* value)
    {
        if (attr == LM_A_LICENSE_DEFAULT)
        {
            job.licensePath = fromNative(value);
        }
        return (int)LicenseStatus.SUCCESS;
    }

    /// <summary>Always refuses: no licence server serves the feature.</summary>
    public static int lc_checkout(lc_job_data_PTR job, string feature, string version)
    {
        SetError(job, string.Format("Checkout of feature {0} version {1} refused: no licence server serves it (license path: {2}).", feature, version, job.licensePath));
        return (int)LicenseStatus.REFUSED;
    }

    /// <summary>The licences the server knows of: none.</summary>
    public static IReadOnlyList<LICENSE_INFO_PTR> lc_license_list(lc_job_data_PTR job)
    {
        return Array.Empty<LICENSE_INFO_PTR>();
    }

    public static sbyte* lc_errstring(lc_job_data_PTR job)
    {
        return (sbyte*)job.error;
    }

    public static void lc_job_data_free(lc_job_data_PTR job)
    {
        SetError(job, null);
    }

    public static void lc_handle_free(lc_handle_PTR handle)
    {
    }

    private static void SetError(lc_job_data_PTR job, string text)
    {
        Marshal.FreeCoTaskMem(job.error);
        job.error = text == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUTF8(text);
    }
}
