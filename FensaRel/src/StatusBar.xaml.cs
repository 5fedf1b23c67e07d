/*
 * Holds one status reading (name, value, unit, severity and timestamp) for data binding. Each
 * setter raises PropertyChanged for itself and for any derived property it feeds: DisplayText
 * depends on Name, Value and Unit, and ForegroundBrush depends on Severity. A bound view therefore
 * refreshes the text and color without other notification. CompareTo orders readings by Timestamp.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FensaRel
{
    /// <summary>
    /// Status item with severity level for color coding
    /// </summary>
    public class StatusItem : INotifyPropertyChanged
    {
        private string _name;
        private string _value;
        private string _unit;
        private SeverityLevel _severity;
        private long _timestamp;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
                // DisplayText is computed from Name, so it must be announced too, or bound text
                // stays stale.
                OnPropertyChanged(nameof(DisplayText));
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(DisplayText));
            }
        }

        public string Unit
        {
            get => _unit;
            set
            {
                _unit = value;
                OnPropertyChanged(nameof(Unit));
                OnPropertyChanged(nameof(DisplayText));
            }
        }

        public SeverityLevel Severity
        {
            get => _severity;
            set
            {
                _severity = value;
                OnPropertyChanged(nameof(Severity));
                // The brush is computed from Severity, so the bound color needs its own
                // notification.
                OnPropertyChanged(nameof(ForegroundBrush));
            }
        }

        /// <summary>
        /// Used only by CompareTo for ordering.
        /// </summary>
        public long Timestamp
        {
            get => _timestamp;
            set
            {
                _timestamp = value;
                OnPropertyChanged(nameof(Timestamp));
            }
        }

        public string DisplayText
        {
            get
            {
                // For example, Name "HR", Value "72" and Unit "bpm" give "HR: 72 bpm". With an
                // empty or null Unit the result is "HR: 72".
                string text = $"{Name}: {Value}";
                if (!string.IsNullOrEmpty(Unit))
                {
                    text += $" {Unit}";
                }
                return text;
            }
        }

        public Brush ForegroundBrush
        {
            get
            {
                switch (Severity)
                {
                    case SeverityLevel.Red:
                        // A new brush is created on each read. Any severity not listed falls
                        // through to white.
                        return new SolidColorBrush(Color.FromRgb(255, 83, 83));
                    case SeverityLevel.Orange:
                        return new SolidColorBrush(Color.FromRgb(255, 186, 69));
                    case SeverityLevel.Green:
                        return new SolidColorBrush(Color.FromRgb(148, 251, 137));
                    case SeverityLevel.Blue:
                        return new SolidColorBrush(Color.FromRgb(117, 192, 231));
                    default:
                        return Brushes.White;
                }
            }
        }

        public StatusItem()
        {
        }

        /// <summary>
        /// Writes the fields directly, so no PropertyChanged events are raised during construction.
        /// </summary>
        public StatusItem(string name, string value, string unit, SeverityLevel severity, long timestamp = 0)
        {
            _name = name;
            _value = value;
            _unit = unit;
            _severity = severity;
            _timestamp = timestamp;
        }

        public int CompareTo(StatusItem other)
        {
            // A null other counts as smaller, so null sorts before any item. Otherwise the result
            // is ascending by Timestamp.
            if (other == null) return 1;
            return Timestamp.CompareTo(other.Timestamp);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers here pass names explicitly, because each setter also announces the derived
        /// properties, which the caller's own name would not cover.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
