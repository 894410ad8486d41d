using System.Runtime.Serialization;

namespace Briveren.Data.General
{
  /// <summary>
  /// Reverse geo-coding result component.
  /// </summary>
  [DataContract]
  public class ReverseGeocodingResultComponent
  {
    /// <summary>
    /// Gets or sets result attributes (components).
    /// </summary>
    [DataMember(Name = "attributes")]
    public ReverseGeocodingResultComponentAttribute[] Attributes { get; set; }
    
    /// <summary>
    /// Gets or sets result long string.
    /// </summary>
    [DataMember(Name = "long_string")]
    public string LongString { get; set; }
    
    /// <summary>
    /// Gets or sets short string.
    /// </summary>
    [DataMember(Name = "short_string")]
    public string ShortString { get; set; }
  }
}
