/*
 * A bindable item that pairs a display name with a list of sweep-analyzer parameters and an
 * availability flag. Each setter stores its value and raises a change notification through the
 * base class, so bound views update. The constructor goes through the setters, so a new item
 * starts out available.
 */
using GalteLio.Parameter;
using System.Collections.Generic;
using WpfTools.MVVM;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  public class ParameterInfo : ViewModelBase
  {
    public string DisplayName
    {
      get { return displayName; }
      set
      {
        displayName = value;
        OnChanged("DisplayName");
      }
    } 
    public List<EnSweepAnalyzerParameter> Parameters
    {
      get { return parameters; }
      set
      {
        // The list reference is replaced, not copied; adding to or removing from the list itself
        // raises no notification here.
        parameters = value;
        OnChanged("Parameters");
      }
    }
    public bool IsAvailable
    {
      get { return isAvailable; }
      set
      {
        isAvailable = value;
        OnChanged("IsAvailable");
      }
    }
    public ParameterInfo(string displayName, List<EnSweepAnalyzerParameter> parameters)
    {
      DisplayName = displayName;
      Parameters = parameters;
      IsAvailable = true;
    }

    private string displayName;

    private List<EnSweepAnalyzerParameter> parameters;

    private bool isAvailable;
  }
}
