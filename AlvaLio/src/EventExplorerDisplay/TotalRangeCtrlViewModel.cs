/*
 * Keeps the cursor position and border times for a total-range event control, and notifies when
 * the right border or the cursor position changes. The constructor fills EventPlotData with fixed
 * coordinates. HandleTotalEventCursorPositionChanged forwards a position to
 * EvtTotalEventCursorPositionChanged subscribers without storing it.
 */
#nullable enable

using System;

using WpfTools.MVVM;

namespace AlvaLio.EventExplorerDisplay
{
  public class TotalRangeCtrlViewModel : ViewModelBase
  {
    private long eventCursorPosition = 50;
    
    private long totalRightBorderTime = 500;
    
    
    public TotalRangeCtrlViewModel()
    {
      this.EventPlotData = GetEventPlotData(0);
    }

    public long TotalRightBorderTime
    {
      get => totalRightBorderTime;
      set
      {
        totalRightBorderTime = value;
        OnChanged(nameof(TotalRightBorderTime));
      }
    }

    /// <summary>
    /// These are set without change notification, unlike the cursor and the right border.
    /// </summary>
    public long TotalLeftBorderTime { get; set; }
    public EventPlotData EventPlotData { get; set; }
    public int EventsPanelIndex { get; set; }

    public long EventCursorPosition
    {
      get => eventCursorPosition;
      set
      {
        eventCursorPosition = value;
        OnChanged(nameof(EventCursorPosition));
      }
    }

    public event Action<double>? EvtTotalEventCursorPositionChanged;

    protected void OnEvtTotalEventCursorPositionChanged(double obj)
    {
      EvtTotalEventCursorPositionChanged?.Invoke(obj);
    }


    /// <summary>
    /// With b 0 this yields (1,20), (25,30), (100,150) and (170,171), named "Event1"; b 1 moves the
    /// second to (35,40) and the fourth to (190,201).
    /// </summary>
    private static EventPlotData GetEventPlotData(int b)
    {
      var list = new System.Collections.Generic.List<EventCoordinate>();
      list.Add(new EventCoordinate(1, 20));

      list.Add(new EventCoordinate(
        25 + b * 10,
        30 + b * 10)
      );


      list.Add(new EventCoordinate(100, 150));

      list.Add(new EventCoordinate(
        170 + b * 20,
        170 + b * 30 + 1)
      );

      return new EventPlotData(0, "Event" + (b + 1), list, Guid.Empty);
    }

    public void HandleTotalEventCursorPositionChanged(double pos)
    {
      this.OnEvtTotalEventCursorPositionChanged(pos);
    }
  }
}
