/*
 * Static helpers turn stream IDs from a data file into FileStreamInfo entries for selection lists,
 * keeping the input order and giving each a readable description.
 */
using System.Collections.Generic;
using System.Linq;
using GalteLio.Persistence;
using BranelorSDK.Core.Streams;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common
{
  using System;

  internal class ExplorerViewModelBase : ViewModelBase
  {
    public static List<FileStreamInfo> GetFileStreamInfosForSpecificTypes(List<StreamID> ids, List<Tuple<EnStreamType, EnStreamSpecificType>> typeList)
    {
      var item = new List<FileStreamInfo>();
      // Keeps IDs whose type pair is in typeList; Tuple compares by value, so a pair matches by
      // its contents, and an empty typeList yields an empty result.
      var list = ids.Where(id => typeList.Contains(Tuple.Create(id.StreamType, id.SpecificType))).ToList();
      foreach (var streamId in list)
      {
        // Description is the source display name followed by the instance, e.g. "Device 2".
        var title = $"{streamId.SourceInstrumentID.DisplayName} {streamId.SourceInstrumentID.Instance}";
        item.Add(new FileStreamInfo() { StreamID = streamId, SourceInstrumentGuid = streamId.SourceInstrumentID.Guid, SourceInstrumentInstance = streamId.SourceInstrumentID.Instance, Description = title});
      }

      return item;
    }

    public static List<FileStreamInfo> GetFileStreamInfosForDataSources(IList<StreamID> ids)
    {
      var list = new List<FileStreamInfo>();
      // Only binary trigger streams count as data sources here.
      foreach (var streamId in ids.Where(id => id.StreamType == EnStreamType.Binary && id.SpecificType == EnStreamSpecificType.Trigger).ToList())
      {
        // Streams from the "DataAcquisition" category use the stream's own name; all others use
        // display name plus instance.
        var title = streamId.SourceInstrumentID.DeviceCategory == "DataAcquisition" ? streamId.Name : $"{streamId.SourceInstrumentID.DisplayName} {streamId.SourceInstrumentID.Instance}";
        list.Add(new FileStreamInfo() { StreamID = streamId, SourceInstrumentGuid = streamId.SourceInstrumentID.Guid, SourceInstrumentInstance = streamId.SourceInstrumentID.Instance, Description = title });
      }
      return list;
    }
  }
}
