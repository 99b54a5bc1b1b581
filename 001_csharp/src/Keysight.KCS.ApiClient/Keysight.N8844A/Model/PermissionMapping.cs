using System.Collections.Generic;
using Newtonsoft.Json;

namespace Keysight.N8844A
{

    /// <summary>
    /// One entry grants Permission to the principal named by the Username and GroupName pair.
    /// Permission is a non-nullable enum. NullValueHandling therefore never omits it, and an unset
    /// entry sends the enum's zero value. The same holds for DatasetPermissions.DefaultPermission.
    /// Permissions is a field with no initializer, so it stays null until assigned, and the null
    /// list is then left out of the JSON.
    /// </summary>
    public class PermissionMapping
    {
        /// <summary>
        /// Gets or Sets Username
        /// </summary>
        [JsonProperty("username", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }
        /// <summary>
        /// Gets or Sets GroupName
        /// </summary>
        [JsonProperty("groupName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string GroupName { get; set; }
        /// <summary>
        /// Gets or Sets Permission
        /// </summary>
        [JsonProperty("permission", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DatasetPermission Permission { get; set; }
    }

    /// <summary>
    /// Represents dataset permissions to REST APIs.
    /// Includes a default permission and a list of username/group set pairs.
    /// The pairs map user principals to their permission to the dataset.
    /// </summary>
    public class DatasetPermissions
    {
        /// <summary>
        /// The default permission that all principals start with to an assigned dataset.
        /// For example, if the default permission is READ_WRITE, every user with any level
        /// of access to the assigned dataset can read and write.  An individual principal
        /// can have more or less permissions within <see cref="DatasetPermissions.Permissions"/>.
        /// (Only has an effect if the server property <c>PER_DATASET_PERMISSIONS_ENABLED</c> is set to true).
        /// </summary>
        [JsonProperty("defaultPermission", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DatasetPermission DefaultPermission;

        /// <summary>
        /// The list of permissions for user principals described by the pair username/group.
        /// If the defaultPermission is NO_ACCESS and the permissions list only contains READ for the
        /// username <c>read_user</c>, then only the user <c>read_user</c> has read access to the dataset.
        /// If the defaultPermission is READ and the permissions list contains READ_WRITE for the username
        /// <c>read_write_user</c> and NO_ACCESS for the username <c>no_access</c>, then all users except
        /// for <c>no_access</c> can read, but only the <c>readwrite_user</c> can write.
        /// (Only has an effect if the server property <c>PER_DATASET_PERMISSIONS_ENABLED</c> is set to true).
        /// </summary>
        [JsonProperty("permissions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<PermissionMapping> Permissions;
    }
}
