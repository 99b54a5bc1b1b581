using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A {
    
    /// <summary>
    /// Describes the specifications that qualify a measurement as part of this histogram bucket.
    /// If you want to filter on a string value, set the values list to either the empty set,
    /// or a set of one or more acceptable string values.  If you want to describe a numeric bucket,
    /// do not include values in the bucket and instead use the minimum and maximum values as the bounds.
    /// If you want to check for null values, set <c>includesNull</c> to true or set values to a list with
    /// one null entry (not the empty set).
    /// </summary>
    public class SplitSpecificationBucket
    {
        /// <summary>
        /// Gets or Sets Values
        /// </summary>
        public List<string> Values { get; set; } = new List<string>();

        /// <summary>
        /// Gets or Sets MinimumValue
        /// </summary>
        public double? MinimumValue { get; set; }

        /// <summary>
        /// Gets or Sets MaximumValue
        /// </summary>
        public double? MaximumValue { get; set; }

        /// <summary>
        /// Gets or Sets MinimumDate
        /// </summary>
        public DateTime? MinimumDate { get; set; }

        /// <summary>
        /// Gets or Sets MaximumDate
        /// </summary>
        public DateTime? MaximumDate { get; set; }

        /// <summary>
        /// Gets or Sets IncludesNull
        /// </summary>
        public bool? IncludesNull { get; set; }
    }


    /// <summary>
    /// Describes the specifications for evaluating whether a measurement matches the
    /// criteria of this split.
    /// </summary>
    public class SplitSpecification
    {
        /// <summary>
        /// Gets or Sets PropertyDefinitionId
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int PropertyDefinitionId { get; set; }

        /// <summary>
        /// Gets or Sets Buckets
        /// </summary>
        public List<SplitSpecificationBucket> Buckets { get; set; } = new List<SplitSpecificationBucket>();

    }


    /// <summary>
    /// Describes measurements by a list of match criteria described by property split specifications or
    /// measurement definition IDs.  A measurement is considered matching if one or more of the buckets
    /// match it.  Optionally, requests using this class may include a summary type for additional aggregate information.
    /// </summary>
    public class FilterItem
    {
        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets Criteria
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public JObject Criteria { get; set; }
    }

    /// <summary>
    /// Sort key for a page of results. Both members are value types, so they are always written
    /// when serializing. Only incoming JSON that lacks either one throws. Pagination carries no
    /// JsonProperty attributes, so a null Order is written under the name Order.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Gets or Sets PropertyDefinitionId
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int PropertyDefinitionId { get; set; }

        /// <summary>
        /// Gets or Sets Ascending
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public bool Ascending { get; set; }
    }

    /// <summary>
    /// Describes which page of matching measurement events is returned and how they are ordered.
    /// </summary>
    public class Pagination
    {
        /// <summary>
        /// Gets or Sets StartIndex
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or Sets PageLimit
        /// </summary>
        public int PageLimit { get; set; }

        /// <summary>
        /// Gets or Sets Order
        /// </summary>
        public Order Order { get; set; }
    }

    /// <summary>
    /// Describes not just matching measurement events as it does with <see cref="SplitRequest"/>, but also
    /// how pagination and ordering is affected.  Both of these parameters are
    /// optional, however, pagination is always applied even when no parameters are specified.
    /// All properties on measurement events will account for pagination and ordering and so will
    /// metadata associated with measurement events like <see cref="KdcClient.MeasurementEventCount(SplitRequest)"/>.
    /// </summary>
    public class QueryRequest: SplitRequest
    {
        /// <summary>
        /// Gets or Sets Pagination
        /// </summary>
        [JsonProperty("pagination")]
        public Pagination Pagination { get; set; }
        /// <summary>
        /// Defaults to false, so attachment details are left out of query results unless this is
        /// set. Only this member and Pagination have explicit JSON names. The inherited
        /// SplitRequest members keep their declared names, and IncludeHidden there defaults to
        /// true. FilterItem.Criteria and Name are Required.Always, so a filter with either left
        /// null throws when the request is serialized.
        /// </summary>
        [JsonProperty("includeAttachmentInfo")]
        public bool IncludeAttachmentInfo { get; set; }
    }

    /// <summary>
    /// Describes measurements by a list of match criteria described by property split specifications or
    /// measurement definition IDs.  A measurement is considered matching if one or more of the buckets
    /// match it.  Optionally, requests using this class may include a summary type for additional aggregate information.
    /// </summary>
    public class SplitRequest
    {
        /// <summary>
        /// Gets or Sets List of bucket groups that describe the set of properties a measurement definition must contain values from in order to be matched.
        /// </summary>
        public List<SplitSpecification> PropertySplits { get; set; } = new List<SplitSpecification>();

        /// <summary>
        /// Gets or Sets MeasurementDefinitionId
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public int MeasurementDefinitionId { get; set; }

        /// <summary>
        /// Gets or Sets Filters
        /// </summary>
        public List<FilterItem> Filters { get; set; } = new List<FilterItem>();


        /// <summary>
        /// Gets or Sets Hidden status of measurement
        /// </summary>
        public bool IncludeHidden { get; set; } = true;
    }
}
