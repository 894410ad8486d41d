using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Briveren.Data.General
{
  /// <summary>
  /// Rev geo result callback.
  /// </summary>
  [DataContract]
  public class ReverseGeoCodingResult
  {
    /// <summary>
    /// Gets or sets provider.
    /// </summary>
    [DataMember(Name = "provider")]
    public ReverseGeocodingProvider Provider { get; set; }
    
    /// <summary>
    /// Gets or sets long address.
    /// </summary>
    [DataMember(Name = "long_address")] 
    public string LongAddress { get; set; }
    
    /// <summary>
    /// Gets or sets short address.
    /// </summary>
    [DataMember(Name = "short_address")]
    public string ShortAddress { get; set; }
    
    /// <summary>
    /// Gets or sets result components.
    /// </summary>
    [DataMember(Name = "result_components")]
    public ReverseGeocodingResultComponent[] ResultComponents { get; set; }
    
    /// <summary>
    /// Deserializes class.
    /// </summary>
    /// <param name="data">Data to deserialize in UTF-8 format.</param>
    /// <returns>Instance of ReverseGeoCodeResult class.</returns>
    public static ReverseGeoCodingResult Deserialize(byte[] data)
    {
      // MemoryStream throws on a null array, so null input fails here rather than returning null
      // the way the string overload does.
      using (var memoryStream = new MemoryStream(data))
      {
        // The JSON keys come from the DataMember names, so renaming a property is harmless but
        // changing a Name breaks reading data in the existing format.
        DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(ReverseGeoCodingResult));
        return (ReverseGeoCodingResult)dataContractJsonSerializer.ReadObject(memoryStream);
      }
    }

    /// <summary>
    /// Deserializes class.
    /// </summary>
    /// <param name="data">Data to deserialize in UTF-8 format.</param>
    /// <returns>Instance of ReverseGeoCodeResult class.</returns>
    public static ReverseGeoCodingResult Deserialize(string data)
    {
      // Null or empty text returns null before any parsing, so callers must handle a null result.
      if (string.IsNullOrEmpty(data)) return null;

      // The text is encoded as UTF-8 to match the encoding the serializer reads by default.
      return Deserialize(Encoding.UTF8.GetBytes(data));
    }

    /// <summary>
    /// Serializes class.
    /// </summary>
    /// <returns>Serialized data in UTF-8 format.</returns>
    public byte[] Serialize()
    {
      using (MemoryStream memoryStream = new MemoryStream())
      {
        // The provider enum is written as its numeric value, so reordering
        // ReverseGeocodingProvider members changes what stored JSON means.
        DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(ReverseGeoCodingResult));
        dataContractJsonSerializer.WriteObject(memoryStream, this);
        // ToArray copies the whole buffer no matter where the stream position is, so there is no
        // need to rewind after writing.
        return memoryStream.ToArray();
      }
    }
  }
}
