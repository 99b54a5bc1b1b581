using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Describes what summary options a client requests for each measurement including those not matched by the buckets in the split requests.
    /// </summary>
    public class SummaryRequest
    {
        /// <summary>
        /// Free-form name with no fixed set of values in this client. Which Options fields apply
        /// depends on this value.
        /// </summary>
        public string SummaryType { get; set; }
        /// <summary>
        /// An arbitrary object containing fields which change the behavior
        /// of the requested <see cref="SummaryRequest.SummaryType"/>.  The set of options available for each summary type are controlled
        /// by the summary implementation.
        /// </summary>
        public JObject Options { get; set; }
        /// <summary>
        /// Describes which criteria is checked when summarizing a measurement - if the measurement matches, the specified
        /// summary type and options are used to summarize it.
        /// </summary>
        public SplitRequest SplitRequest { get; set; }
    }

    /// <summary>
    /// Represents a request for summarizing how frequently aggregate measurements or measurement properties occur (histogram).
    /// </summary>
    public class AnalysisRequest
    {
        /// <summary>
        /// Specifies which measurements are aggregated (counted) for statistics.
        /// </summary>
        public SplitRequest SplitRequest { get; set; }
        /// <summary>
        /// Specifies which <see cref="PropertyDefinitionWithId"/>s should be omitted when calculating
        /// property combinations.  Without this, the server calculates every possible combination of properties for every measurement.
        /// Use with caution because analyzing every possible combination of properties takes exponentially more time per property.
        /// </summary>
        public List<int> ExcludedPropertyDefinitionIds { get; set; }
    }

    /// <summary>
    /// Metadata about the dimensions of the histogram data.
    /// </summary>
    public class HistogramMetadata
    {
        /// <summary>
        /// A list of bin bounds.  A bin's lower bound is described by <c>bins[i].lowerBound</c>
        /// and its upper bound is described by <c>bins[i + 1].lowerBound</c>.
        /// </summary>
        public List<HistogramBin> Bins { get; set; }
    }

    /// <summary>
    /// Represents a specific bin in a histogram.
    /// </summary>
    public class HistogramBin
    {
        /// <summary>
        /// Lower bound of the bin (inclusive)
        /// </summary>
        public double LowerBound { get; set; }

        /// <summary>
        /// Upper bound of the bin (exclusive)
        /// </summary>
        public double UpperBound { get; set; }
    }

    /// <summary>
    /// Stores counts in a histogram.
    /// The indices correspond with the bins in the <see cref="HistogramMetadata"/>
    /// </summary>
    public class Histogram
    {
        /// <summary>
        /// Each index of this list corresponds with an index in the <see cref="HistogramMetadata.Bins"/> array.
        /// It represents the count of aggregate values (and sometimes related properties) within that
        /// bin's bounds.  The dimensionality of the bins vs. the counts is determined by the <see cref="AnalysisRequest.SplitRequest"/>.
        /// For example, if a user requests a one dimensional histogram of 100 bins (where the extremes are closed bins of 
        /// negative and positive infinity) of a specific measurement type, the count at index 50 represents the number of
        /// measurement events that have a measurement with the requested definition whose value is greater than or equal
        /// to the lower bound stored in <c>HistogramMetadata.Bins[50]</c> and less than the upper bound stored in 
        /// <c>HistogramMetadata.Bins[51]</c>.
        /// </summary>
        public List<double> Counts { get; set; }
    }

    /// <summary>
    /// Represents the full response for a given <see cref="AnalysisRequest"/>.
    /// In general, one <c>AnalysisRequest</c> yields one <c>AnalysisResponse</c>
    /// with additional data in the <see cref="Explanations"/> field.  Each item
    /// in <see cref="Explanations"/> has a <see cref="Histogram.Counts"/> field where
    /// the size of the counts list is equal to the <see cref="AnalysisResponse.GlobalHistogram"/>
    /// plus additional dimensions based on the <see cref="Explanation.Properties"/> which are
    /// other properties (or permutations of other properties) that occur on events that contribute
    /// to the global <see cref="AnalysisResponse.GlobalHistogram"/>.
    /// </summary>
    public class AnalysisResponse
    {
        /// <summary>
        /// Defines the metadata about how to read the dimensions of the <see cref="Histogram.Counts"/>.
        /// </summary>
        public HistogramMetadata HistogramMetadata { get; set; }
        /// <summary>
        /// Counts or aggregates measurements by the buckets defined by the given split request.
        /// </summary>
        public Histogram GlobalHistogram { get; set; }
        /// <summary>
        /// Each entry has explanations about why certain parts of the global histogram exist.
        /// These items detail how different properties or combinations of properties affect
        /// the global histogram.
        /// </summary>
        public List<AnalysisResponseItem> Explanations { get; set; }
    }

    /// <summary>
    /// Additional dimensions on the histogram in the general response.
    /// </summary>
    public class AnalysisResponseItem
    {
        /// <summary>
        /// Counts of measurements matching other combinations of properties.  Their dimensions are
        /// the same dimensions as the <see cref="AnalysisResponse.GlobalHistogram"/> with the dimensions
        /// of the <see cref="AnalysisResponseItem.Explanation"/> added.
        /// </summary>
        public Histogram Histogram { get; set; }
        /// <summary>
        /// An explanation for either one or more hyperdimensions within a histogram
        /// where the dimensions are composed of a MDef -> Value and a set of
        /// properties that define when the MDef value is found as the explanation.
        /// For example, a common explanation is the Meas:Power -> 5.0, Prop:State -> Fail
        /// explanation, which would say many measurements have a power of 5.0 when
        /// the property <c>State</c> has the value Fail.
        /// </summary>
        public Explanation Explanation { get; set; }
    }

    /// <summary>
    /// Metadata and statistics about each unique measurement tuple and its value in the buckets described by the summary request.
    /// </summary>
    public class SummaryResponseItem
    {
        /// <summary>
        /// Represented as a one dimensional reduction of the bucket indidies
        /// based on the request's buckets in <c>propertyBuckets</c> where each bucket adds
        /// one dimension to the vector space.
        /// <para>
        /// Ex: A single request for a numeric property with 10 buckets representing equality and 2 buckets
        /// representing unequal values with the <c>String</c> summary type would yield 12 items in the result,
        /// with vectors [0], [1], [2], ... [8], [9], [10], [11] and a vector of [10, 5] would aggregate
        /// buckets 10, 11, 12, 13, 14, and 15 because only 10 and 11 exist in the space.
        /// </para>
        /// </summary>
        public List<int> BucketIndices;

        /// <summary>
        /// Kept as a raw JObject because its shape depends on the requested summary type.
        /// </summary>
        public JObject Summary;
    }

    /// <summary>
    /// Represents the full summary response.  Includes properties for the histogram
    /// used for analysis with or without explanations and the individual measurement statistic summaries
    /// as a list.
    /// </summary>
    public class SummaryResponse
    {
        /// <summary>
        /// Public fields, serialized under their declared names. Both stay null when absent from
        /// the response.
        /// </summary>
        public JObject GlobalSummary;
        /// <summary>
        /// Each entry carries BucketIndices, one index per split dimension, plus its own summary
        /// object.
        /// </summary>
        public List<SummaryResponseItem> Summaries;
    }
}
