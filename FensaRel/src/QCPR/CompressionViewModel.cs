/*
 * Turns a stream of depth percentages into bindable flags: whether the depth is exactly 100 or 0
 * right now, and whether it reached either end recently. Three error indicators, for too little
 * release, too little compression and too deep compression, each latch after three positive
 * reports in a row. Each also carries a height taken from the clamped error percentage. A report
 * of zero or less clears its own indicator, and switching IsInactive on clears all three flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.QCPR
{
  public class CompressionViewModel : Base_VM
  {
    public double DepthPercent
    {
      get
      {
        return _depthPercent;
      }
      set
      {
        if (_depthPercent == value)
          return;


        _lastDepth = _depthPercent;

        _depthPercent = value;


        NotifyPropertyChanged("DepthPercent");



        // The comparisons are exact, so 99.9 counts as neither fully compressed nor fully
        // released.
        IsFullyCompressed = DepthPercent == 100;
        IsFullyReleased = DepthPercent == 0;



        if (IsFullyCompressed)
        {
          // Records the moment the depth reached 100; the expiry check below measures from it.
          WasFullyCompressed = true;
          _lastFullyCompressed = DateTime.Now;
        }
        if (IsFullyReleased)
        {
          WasFullyReleased = true;
          _lastFullyReleased = DateTime.Now;
        }


        // The two-second expiry is checked only when DepthPercent changes again, so a Was flag
        // stays true while the depth holds still. For example, 100 at t=0 sets it, 50 at t=1 keeps
        // it, and 40 at t=2.5 clears it.
        if (WasFullyCompressed)
        {
          if ((DateTime.Now - _lastFullyCompressed).TotalSeconds > 2)
          {
            WasFullyCompressed = false;
          }
        }

        if (WasFullyReleased)
        {
          if ((DateTime.Now - _lastFullyReleased).TotalSeconds > 2)
          {
            WasFullyReleased = false;
          }
        }
      }
    }

    private DateTime _lastFullyCompressed = DateTime.Now;
    private DateTime _lastFullyReleased = DateTime.Now;

    public bool IsFullyReleased
    {
      get
      {
        return _isFullyReleased;
      }
      set
      {
        if (value == _isFullyReleased) return;

        _isFullyReleased = value;

        NotifyPropertyChanged("IsFullyReleased");
      }
    }

    public bool WasFullyReleased
    {
      get
      {
        return _wasFullyReleased;
      }
      set
      {
        if (value == _wasFullyReleased) return;

        _wasFullyReleased = value;

        NotifyPropertyChanged("WasFullyReleased");
      }
    }

    public bool IsFullyCompressed
    {
      get
      {
        return _isFullyCompressed;
      }
      set
      {
        if (value == _isFullyCompressed) return;

        _isFullyCompressed = value;

        NotifyPropertyChanged("IsFullyCompressed");
      }
    }

    public bool WasFullyCompressed
    {
      get
      {
        return _wasFullyCompressed;
      }
      set
      {
        if (value == _wasFullyCompressed) return;

        _wasFullyCompressed = value;

        NotifyPropertyChanged("WasFullyCompressed");
      }
    }



    public bool IsInactive
    {
      get
      {
        return _isInactive;
      }
      set
      {
        if (value == _isInactive) return;

        _isInactive = value;

        NotifyPropertyChanged("IsInactive");

        // Only the flags are cleared, not the counters. After a run of three bad reports, one more
        // positive report latches the flag again at once.
        if (value)
        {
          IsCompressionBad = false;
          IsCompressionTooDeep = false;
          IsReleaseBad = false;
        }
      }
    }



    public bool IsReleaseBad
    {
      get
      {
        return _isReleaseBad;
      }
      private set
      {
        if (value == _isReleaseBad)
          return;

        _isReleaseBad = value;

        NotifyPropertyChanged("IsReleaseBad");
      }
    }


    public int BadReleaseHeight
    {
      get
      {
        return _badReleaseHeight;
      }
      private set
      {
        if (value == _badReleaseHeight)
          return;

        _badReleaseHeight = value;

        NotifyPropertyChanged("BadReleaseHeight");
      }
    }
    /// <summary>
    /// The height is 10 until the first latch sets it.
    /// </summary>
    private int _badReleaseHeight = 10;


    /// <summary>
    /// Clamps the error to at most 100. Zero or less resets the run; anything else is raised to at
    /// least 5 and counted. From the third positive call in a row, the flag is set and the height
    /// updated, and the count keeps rising until a non-positive call. For example, 2.3, 40 and 150
    /// are clamped to 5, 40 and 100, and only the third call sets the height, to 100.
    /// </summary>
    public void SetNotEnoughReleaseError(double percentError)
    {
      if (percentError > 100)
      {
        percentError = 100;
      }

      if (percentError <= 0)
      {
        _badReleaseCount = 0;
        IsReleaseBad = false;
      }
      else
      {
        if (percentError < 5)
        {
          percentError = 5;
        }

        _badReleaseCount++;

        if (_badReleaseCount >= 3)
        {
          // The cast truncates, so 37.8 becomes 37.
          BadReleaseHeight = (int)percentError;
          IsReleaseBad = true;
        }
      }
    }




    public bool IsCompressionBad
    {
      get
      {
        return _isCompressionBad;
      }
      private set
      {
        if (value == _isCompressionBad)
          return;

        _isCompressionBad = value;

        NotifyPropertyChanged("IsCompressionBad");
      }
    }


    public int BadCompressionHeight
    {
      get
      {
        return _badCompressionHeight;
      }
      private set
      {
        if (value == _badCompressionHeight)
          return;

        _badCompressionHeight = value;

        NotifyPropertyChanged("BadCompressionHeight");
      }
    }
    private int _badCompressionHeight = 10;



    /// <summary>
    /// Follows the same rules as SetNotEnoughReleaseError, applied to the compression counter and
    /// flag.
    /// </summary>
    public void SetNotEnoughCompressionError(double percentError)
    {
      if (percentError > 100)
      {
        percentError = 100;
      }

      if (percentError <= 0)
      {
        _badCompressionCount = 0;
        IsCompressionBad = false;
      }
      else
      {
        if (percentError < 5)
        {
          percentError = 5;
        }

        _badCompressionCount++;

        if (_badCompressionCount >= 3)
        {
          BadCompressionHeight = (int)percentError;
          IsCompressionBad = true;
        }
      }
    }


    public bool IsCompressionTooDeep
    {
      get
      {
        return _isCompressionTooDeep;
      }
      private set
      {
        if (value == _isCompressionTooDeep)
          return;

        _isCompressionTooDeep = value;

        NotifyPropertyChanged("IsCompressionTooDeep");
      }
    }


    public int DeepCompressionHeight
    {
      get
      {
        return _deepCompressionHeight;
      }
      private set
      {
        if (value == _deepCompressionHeight)
          return;

        _deepCompressionHeight = value;

        NotifyPropertyChanged("DeepCompressionHeight");
      }
    }
    private int _deepCompressionHeight = 10;


    /// <summary>
    /// Follows the same rules again, for the too-deep counter and flag.
    /// </summary>
    public void SetTooMuchCompressionError(double percentError)
    {
      if (percentError > 100)
      {
        percentError = 100;
      }

      if (percentError <= 0)
      {
        _deepCompressionCount = 0;
        IsCompressionTooDeep = false;
      }
      else
      {
        if (percentError < 5)
        {
          percentError = 5;
        }

        _deepCompressionCount++;

        if (_deepCompressionCount >= 3)
        {
          DeepCompressionHeight = (int)percentError;
          IsCompressionTooDeep = true;
        }
      }
    }


    public CompressionViewModel()
    {

    }

    private double _depthPercent;
    private double _lastDepth;
    private bool _isFullyReleased;
    private bool _wasFullyReleased;
    private bool _isFullyCompressed;
    private bool _wasFullyCompressed;
    private bool _isInactive;
    private int _badReleaseCount;
    private bool _isReleaseBad;
    private int _badCompressionCount;
    private bool _isCompressionBad;
    private int _deepCompressionCount;
    private bool _isCompressionTooDeep;
  }
}
