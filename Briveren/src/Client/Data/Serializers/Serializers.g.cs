#pragma warning disable 1591, 0612, 3021
#region Designer generated code
namespace Briveren.Client.Data.Serializers;

public sealed class BriverenClientDataSerializer : global::ProtoBuf.Meta.TypeModel {
    private static readonly global::System.Type[] knownTypes = new global::System.Type[] {
      typeof(global::Briveren.Client.Data.General.TrackerStartEndPositionParameters),
        typeof(global::Briveren.Client.Data.Model.TrackPointsDataSet),
        typeof(global::Briveren.Data.Tracking.Position),
        typeof(global::Briveren.Data.Tracking.TrackPoint)
    };
    protected override int GetKeyImpl(global::System.Type type) {
      return global::System.Array.IndexOf(knownTypes, type);
    }
    static void Write(global::Briveren.Client.Data.General.TrackerStartEndPositionParameters instance, global::ProtoBuf.ProtoWriter writer) {
      if(instance.TrackGroupId != global::System.Guid.Empty) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
        global::ProtoBuf.BclHelpers.WriteGuid(instance.TrackGroupId, writer);
      }
      if(instance.Position != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
        global::ProtoBuf.SubItemToken token_Position = global::ProtoBuf.ProtoWriter.StartSubItem(instance.Position, writer);
        Write(instance.Position, writer);
        global::ProtoBuf.ProtoWriter.EndSubItem(token_Position, writer);
      }
      if(instance.CustomAddress != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
        global::ProtoBuf.ProtoWriter.WriteString(instance.CustomAddress, writer);
      }
      if(instance.ReverseGeocodingSerialized != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
        global::ProtoBuf.ProtoWriter.WriteBytes(instance.ReverseGeocodingSerialized, writer);
      }
      if(instance.PositionTokenId != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
        global::ProtoBuf.BclHelpers.WriteGuid((global::System.Guid)instance.PositionTokenId, writer);
      }
      if(instance.Distance != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.Distance.Value, writer);
      }
    }
    protected override void Serialize(int key, object value, global::ProtoBuf.ProtoWriter dest) {
      switch(key) {
      case 0:
        Write((global::Briveren.Client.Data.General.TrackerStartEndPositionParameters)value, dest);
        break;
      case 1:
        Write((global::Briveren.Client.Data.Model.TrackPointsDataSet)value, dest);
        break;
      case 2:
        Write((global::Briveren.Data.Tracking.Position)value, dest);
        break;
      case 3:
        Write((global::Briveren.Data.Tracking.TrackPoint)value, dest);
        break;
      }
    }
    static global::Briveren.Client.Data.General.TrackerStartEndPositionParameters Read(global::Briveren.Client.Data.General.TrackerStartEndPositionParameters instance, global::ProtoBuf.ProtoReader source) {
      int num;
      while((num = source.ReadFieldHeader()) > 0) {
        switch(num) {
        case 1:
          instance.TrackGroupId = global::ProtoBuf.BclHelpers.ReadGuid(source);
          break;
        case 2:
          global::ProtoBuf.SubItemToken token_Position = global::ProtoBuf.ProtoReader.StartSubItem(source);
          var obj_Position = Read(instance.Position, source);
          global::ProtoBuf.ProtoReader.EndSubItem(token_Position, source);
          if(obj_Position != null) instance.Position = obj_Position;
          break;
        case 3:
          var obj_CustomAddress = source.ReadString();
          if(obj_CustomAddress != null) instance.CustomAddress = obj_CustomAddress;
          break;
        case 4:
          var obj_ReverseGeocodingSerialized = global::ProtoBuf.ProtoReader.AppendBytes(instance.ReverseGeocodingSerialized, source);
          if(obj_ReverseGeocodingSerialized != null) instance.ReverseGeocodingSerialized = obj_ReverseGeocodingSerialized;
          break;
        case 5:
          instance.PositionTokenId = global::ProtoBuf.BclHelpers.ReadGuid(source);
          break;
        case 6:
          instance.Distance = (int?)(source.ReadInt32());
          break;
        default:
          source.SkipField();
          break;
        }
      }
      return instance;
    }
    static void Write(global::Briveren.Client.Data.Model.TrackPointsDataSet instance, global::ProtoBuf.ProtoWriter writer) {
      if(instance.GetType() != typeof(global::Briveren.Client.Data.Model.TrackPointsDataSet)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::Briveren.Client.Data.Model.TrackPointsDataSet), instance.GetType());
      if(instance.TrackPointsList != null) {
        foreach (var elem in instance.TrackPointsList) {
          global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
          global::ProtoBuf.SubItemToken token_elem = global::ProtoBuf.ProtoWriter.StartSubItem(elem, writer);
          Write(elem, writer);
          global::ProtoBuf.ProtoWriter.EndSubItem(token_elem, writer);
        }
      }
    }
    static global::Briveren.Client.Data.Model.TrackPointsDataSet Read(global::Briveren.Client.Data.Model.TrackPointsDataSet instance, global::ProtoBuf.ProtoReader source) {
      int num;
      while((num = source.ReadFieldHeader()) > 0) {
        switch(num) {
        case 1:
          if(instance == null) { instance = new global::Briveren.Client.Data.Model.TrackPointsDataSet(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          var TrackPointsList_col = instance.TrackPointsList;
          var TrackPointsList_orig = TrackPointsList_col;
          if(TrackPointsList_col == null) TrackPointsList_col = new global::System.Collections.Generic.List<global::Briveren.Data.Tracking.TrackPoint>();
          int num_TrackPointsList = source.FieldNumber;
          do {
          global::ProtoBuf.SubItemToken token_TrackPointsList = global::ProtoBuf.ProtoReader.StartSubItem(source);
          global::Briveren.Data.Tracking.TrackPoint obj_TrackPointsList = Read((global::Briveren.Data.Tracking.TrackPoint)null, source);
          global::ProtoBuf.ProtoReader.EndSubItem(token_TrackPointsList, source);
          TrackPointsList_col.Add(obj_TrackPointsList);
          } while(source.TryReadFieldHeader(num_TrackPointsList));
          if(!object.ReferenceEquals(TrackPointsList_orig, TrackPointsList_col)) instance.@TrackPointsList = TrackPointsList_col;
          break;
        default:
          if(instance == null) { instance = new global::Briveren.Client.Data.Model.TrackPointsDataSet(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          source.SkipField();
          break;
        }
      }
      if(instance == null) global::ProtoBuf.ProtoReader.NoteObject(instance = new global::Briveren.Client.Data.Model.TrackPointsDataSet(), source);
      return instance;
    }
    static void Write(global::Briveren.Data.Tracking.Position instance, global::ProtoBuf.ProtoWriter writer) {
      if(instance.GetType() != typeof(global::Briveren.Data.Tracking.Position)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::Briveren.Data.Tracking.Position), instance.GetType());
      if(instance.RecordedOnSutcSpecified) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.RecordedOnSutc, writer);
      }
      if(instance.X != default(int)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.X, writer);
      }
      if(instance.Y != default(int)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.Y, writer);
      }
      if(instance.Speed != default(ushort)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteUInt16(instance.Speed, writer);
      }
      if(instance.Altitude != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt16((short)instance.Altitude, writer);
      }
      if(instance.HorizontalAccuracy != default(byte)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteByte(instance.HorizontalAccuracy, writer);
      }
      if(instance.VerticalAccuracy != default(byte)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteByte(instance.VerticalAccuracy, writer);
      }
    }
    static global::Briveren.Data.Tracking.Position Read(global::Briveren.Data.Tracking.Position instance, global::ProtoBuf.ProtoReader source) {
      int num;
      while((num = source.ReadFieldHeader()) > 0) {
        switch(num) {
        case 1:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@RecordedOnSutc = source.ReadInt32();
          instance.@RecordedOnSutcSpecified = true;
          break;
        case 2:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@X = source.ReadInt32();
          break;
        case 3:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@Y = source.ReadInt32();
          break;
        case 4:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@Speed = source.ReadUInt16();
          break;
        case 5:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@Altitude = (short?)(source.ReadInt16());
          break;
        case 6:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@HorizontalAccuracy = source.ReadByte();
          break;
        case 7:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@VerticalAccuracy = source.ReadByte();
          break;
        default:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.Position(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          source.SkipField();
          break;
        }
      }
      if(instance == null) global::ProtoBuf.ProtoReader.NoteObject(instance = new global::Briveren.Data.Tracking.Position(), source);
      return instance;
    }
    static void Write(global::Briveren.Data.Tracking.TrackPoint instance, global::ProtoBuf.ProtoWriter writer) {
      if(instance.GetType() != typeof(global::Briveren.Data.Tracking.TrackPoint)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::Briveren.Data.Tracking.TrackPoint), instance.GetType());
      if(instance.RecordedOnSutc != default(int)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.RecordedOnSutc, writer);
      }
      if(instance.GSMSignal != default(byte)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteByte(instance.GSMSignal, writer);
      }
      if(instance.InternetConnectivity != default(byte)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteByte(instance.InternetConnectivity, writer);
      }
      if(instance.BatteryStatus != default(byte)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteByte(instance.BatteryStatus, writer);
      }
      if(instance.DistanceFromStart != default(int)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.DistanceFromStart, writer);
      }
      if(instance.DurationFromStart != default(int)) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Variant, writer);
        global::ProtoBuf.ProtoWriter.WriteInt32(instance.DurationFromStart, writer);
      }
      if(instance.PositionStore != null) {
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, writer);
        global::ProtoBuf.SubItemToken token_PositionStore = global::ProtoBuf.ProtoWriter.StartSubItem(instance.PositionStore, writer);
        Write(instance.PositionStore, writer);
        global::ProtoBuf.ProtoWriter.EndSubItem(token_PositionStore, writer);
      }
    }
    static global::Briveren.Data.Tracking.TrackPoint Read(global::Briveren.Data.Tracking.TrackPoint instance, global::ProtoBuf.ProtoReader source) {
      int num;
      while((num = source.ReadFieldHeader()) > 0) {
        switch(num) {
        case 1:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@RecordedOnSutc = source.ReadInt32();
          break;
        case 2:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@GSMSignal = source.ReadByte();
          break;
        case 3:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@InternetConnectivity = source.ReadByte();
          break;
        case 4:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@BatteryStatus = source.ReadByte();
          break;
        case 5:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@DistanceFromStart = source.ReadInt32();
          break;
        case 6:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          instance.@DurationFromStart = source.ReadInt32();
          break;
        case 7:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          global::ProtoBuf.SubItemToken token_PositionStore = global::ProtoBuf.ProtoReader.StartSubItem(source);
          var obj_PositionStore = Read(instance.PositionStore, source);
          global::ProtoBuf.ProtoReader.EndSubItem(token_PositionStore, source);
          if(obj_PositionStore != null) instance.@PositionStore = obj_PositionStore;
          break;
        default:
          if(instance == null) { instance = new global::Briveren.Data.Tracking.TrackPoint(); global::ProtoBuf.ProtoReader.NoteObject(instance, source); }
          source.SkipField();
          break;
        }
      }
      if(instance == null) global::ProtoBuf.ProtoReader.NoteObject(instance = new global::Briveren.Data.Tracking.TrackPoint(), source);
      return instance;
    }
    protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source) {
      switch(key) {
      case 0:
        return ReadTrackerStartEndPositionParameters(value, source);
      case 1:
        return Read((global::Briveren.Client.Data.Model.TrackPointsDataSet)value, source);
      case 2:
        return Read((global::Briveren.Data.Tracking.Position)value, source);
      case 3:
        return Read((global::Briveren.Data.Tracking.TrackPoint)value, source);
      default:
        return null;
      }
    }
    internal static object ReadTrackerStartEndPositionParameters(object value, global::ProtoBuf.ProtoReader source) {
      if(value != null) return Read((global::Briveren.Client.Data.General.TrackerStartEndPositionParameters)value, source);
      else return Read(default(global::Briveren.Client.Data.General.TrackerStartEndPositionParameters), source);
    }
}

#endregion
#pragma warning restore 1591, 0612, 3021
