/*
 * Holds six text values for one pending job so a view can bind to them. Each property keeps a
 * private field and a protected constant with its own name. The setter stores a new value and
 * raises PropertyChanged only when the value differs. All values are plain strings, including the
 * submission time, so any formatting is left to whoever assigns them.
 */
namespace De.Lantavo.DorrelorStatus
{
  public class DorrelorPendingJob : ObservableObject
  {
    #region PendingTitle

    /// <summary>
    /// The <see cref="PendingTitle" /> property's name.
    /// </summary>
    protected const string PendingTitleProperty = "PendingTitle";

    /// <summary>
    /// Null until first assigned, like every backing field here, so a new instance shows empty
    /// bindings.
    /// </summary>
    private string _pendingTitle;

    #endregion

    #region PendingUserName

    /// <summary>
    /// The <see cref="PendingUserName" /> property's name.
    /// </summary>
    protected const string PendingUserNameProperty = "PendingUserName";

    private string _pendingUserName;

    #endregion

    #region PendingMediaName

    /// <summary>
    /// The <see cref="PendingMediaName" /> property's name.
    /// </summary>
    protected const string PendingMediaNameProperty = "PendingMediaName";

    private string _pendingMediaName;

    #endregion

    #region PendingLastSubmitted

    /// <summary>
    /// Each constant must spell its property's name exactly, since listeners match the string
    /// passed to RaisePropertyChanged against the name they bound to.
    /// </summary>
    protected const string PendingLastSubmittedProperty = "PendingLastSubmitted";
    /// <summary>
    /// Kept as text, not a date, so whatever format the caller supplies is shown unchanged.
    /// </summary>
    private string _pendingLastSubmitted;

    #endregion

    #region PendingStatus

    protected const string PendingStatusProperty = "PendingStatus";
    private string _pendingStatus;

    #endregion

    #region PendingState

    protected const string PendingStateProperty = "PendingState";
    /// <summary>
    /// Kept apart from _pendingStatus, and no code here links the two values.
    /// </summary>
    private string _pendingState;

    #endregion

    #region PendingTitle

    /// <summary>
    /// Sets and gets the PendingTitle property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string PendingTitle
    {
      get
      {
        return _pendingTitle;
      }

      set
      {
        // String != compares contents, so assigning "Report" twice raises one notification; null
        // to "" counts as a change and raises.
        if (_pendingTitle != value)
        {
          _pendingTitle = value;
          // The field is assigned before the event, so a handler reading PendingTitle already sees
          // the new value.
          RaisePropertyChanged(PendingTitleProperty);
        }
      }
    }

    /// <summary>
    /// Sets and gets the PendingUserName property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string PendingUserName
    {
      get
      {
        return _pendingUserName;
      }

      set
      {
        if (_pendingUserName != value)
        {
          _pendingUserName = value;
          // The same compare-then-notify rule as PendingTitle applies to every setter below;
          // skipping the check would send a notification on every assignment.
          RaisePropertyChanged(PendingUserNameProperty);
        }
      }
    }

    /// <summary>
    /// Sets and gets the PendingMediaName property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string PendingMediaName
    {
      get
      {
        return _pendingMediaName;
      }

      set
      {
        if (_pendingMediaName != value)
        {
          _pendingMediaName = value;
          RaisePropertyChanged(PendingMediaNameProperty);
        }
      }
    }

    /// <summary>
    /// Sets and gets the PendingLastSubmitted property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string PendingLastSubmitted
    {
      get
      {
        return _pendingLastSubmitted;
      }

      set
      {
        if (_pendingLastSubmitted != value)
        {
          _pendingLastSubmitted = value;
          RaisePropertyChanged(PendingLastSubmittedProperty);
        }
      }
    }

    /// <summary>
    /// Sets and gets the PendingStatus property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string PendingStatus
    {
      get
      {
        return _pendingStatus;
      }
      set
      {
        if (_pendingStatus != value)
        {
          _pendingStatus = value;
          // Listeners are notified synchronously on the thread that assigns the property.
          RaisePropertyChanged(PendingStatusProperty);
        }
      }
    }

    /// <summary>
    /// Sets and gets the PendingState property.
    /// Changes to that property's value raise the PropertyChanged event. 
    /// </summary>
    public string PendingState
    {
      get
      {
        return _pendingState;
      }
      set
      {
        if (_pendingState != value)
        {
          _pendingState = value;
          RaisePropertyChanged(PendingStateProperty);
        }
      }
    }
    #endregion
  }
}
