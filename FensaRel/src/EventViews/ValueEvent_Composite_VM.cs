/*
 * Represents an event made of sub-events, each built from its own XML node through
 * ValueEventFactory. The composite kind decides whether several sub-events may be reported and
 * whether a report without a value is allowed. The selected sub-events decide whether the event
 * can run, what GetEvent lists and what RegisterEvent sends. A single auto-set sub-event can stand
 * in when nothing is selected.
 */
using LiquidTechnologies.Runtime;
using NetClientLib;
using NetParamLibCS;
using SapsCommonResources;
using Translator = SapsCommonResources.Translator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace FensaRel.EventViews
{
    public class ValueEvent_Composite_VM : ValueEvent_VM
    {
        public ValueEvent_Composite_VM(Zalrevel.ScenarioFileLib.CompositeViewItemType node)
            : base(node)
        {
            // Cpr and Composite both allow multiple sub-events, and only Composite may be reported
            // with none selected; any other kind is single.
            var compositeType = node.CompositeType;
            switch (compositeType)
            {
                case Zalrevel.ScenarioFileLib.Enumerations.CompositeTypeEnum.Zalrevel_ScenarioFileLib_Items_Cpr:
                    {
                        Type = EventTypes.CompositeMultipleEvent;
                    }
                    break;
                case Zalrevel.ScenarioFileLib.Enumerations.CompositeTypeEnum.Zalrevel_ScenarioFileLib_Items_Composite:
                    {
                        Type = EventTypes.CompositeMultipleEvent;
                        AllowReportWithoutValue = true;
                    }
                    break;
                default:
                    {
                        Type = EventTypes.CompositeSingleEvent;
                    }
                    break;
            }
            Explanation = node.Explanation != null ? node.Explanation.PrimitiveValue : null;

            SubEvents.Clear();
            var allEventsFaked  = true;
            // Sub-events are parsed through the same factory, so nested composites are possible.
            foreach (var iter in node.ViewItems.ViewItemCol)
            {
                var subEvent    = ValueEventFactory.ParseAnyViewItem(iter);
                SubEvents.Add(subEvent);

                if (subEvent.AutoSet == false)
                    allEventsFaked = false;
            }
            // AutoSet holds only when there is exactly one sub-event and it is itself auto-set:
            // one auto-set child gives true, two auto-set children give false, and no children
            // give false.
            AutoSet = allEventsFaked && node.ViewItems.ViewItemCol.Count == 1;
        }

        /// <summary>
        /// Takes over the same sub-event objects from another composite rather than copies of them,
        /// and recomputes AutoSet by the constructor's rule.
        /// </summary>
        public override void UpdateValues(Event_VM from)
        {
            if (from is ValueEvent_Composite_VM)
            {
                SubEvents.Clear();
                var allEventsFaked = true;
                foreach (var iter in (from as ValueEvent_Composite_VM).SubEvents)
                {
                    SubEvents.Add(iter);
                    if (iter.AutoSet == false)
                        allEventsFaked = false;
                }
                AutoSet = allEventsFaked && SubEvents.Count == 1;
            }
            base.UpdateValues(from);
        }

        /// <summary>
        /// Can run when empty reports are allowed or when at least one sub-event is selected.
        /// </summary>
        override protected bool CanExecuteEvent()
        {
            var ret = false;
            if (AllowReportWithoutValue)
            {
                ret = true;
            }
            else
            {
                foreach (var item in SubEvents)
                {
                    if (item.IsSelected)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Lists the Ids of the selected sub-events as arguments after the composite's own Id.
        /// </summary>
        public override Tuple<string, string[]> GetEvent()
        {
            var args = new List<string>();
            foreach (var item in SubEvents)
            {
                if (item.IsSelected)
                    args.Add(item.Id);
            }
            return new Tuple<string, string[]>(Id, args.ToArray());
        }


        #region Child Control helpers to be extended by VM
        //======================================================================
        //    Child Control Helpers
        //======================================================================
        private ObservableCollection<ValueEvent_VM> _subEvents = new ObservableCollection<ValueEvent_VM>();
        public ObservableCollection<ValueEvent_VM> SubEvents
        {
            get { return _subEvents; }
            set
            {
                if (_subEvents != value)
                {
                    _subEvents = value;
                    NotifyPropertyChanged<ObservableCollection<ValueEvent_VM>>(() => SubEvents);
                }
            }
        }
        /// <summary>
        /// Builds an image from the Value of the first sub-event whose Id is airway insertion or
        /// oxygen device, and returns null when none matches or the translation has no image. The
        /// image is saved as PNG into memory and loaded with OnLoad, so the stream can be disposed
        /// at the end of the using block. It is frozen so it can be used across threads. A new
        /// bitmap is made on every read.
        /// </summary>
        public override System.Windows.Media.ImageSource Image
        {
            get
            {
                foreach (var item in SubEvents)
                {
                    if (item.Id == "Zalrevel.Event.Insert advanced airway" || item.Id == "Zalrevel.Event.Oxygen device")
                    {
                        var image  = Translator.guiImageTranslate(item.Value);
                        if (null == image){ return null; }

                        using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                        {
                            image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                            memoryStream.Position = 0;

                            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bitmapImage.StreamSource  = memoryStream;
                            bitmapImage.EndInit();
                            bitmapImage.Freeze();
                            return bitmapImage;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Collects each selected sub-event with its key, or 0 when it is not checkable, then sends
        /// the whole set in one compositeEventsChecked call with the composite's own key or 0.
        /// Example: a checkable second sub-event with key 7, when selected, gives one entry with
        /// key 7.
        /// </summary>
        public override void RegisterEvent()
        {
            var eventArgs       = new List<NetRpcLib.EventKeyAndValues>();
            var events          = new List<Tuple<uint, Tuple<string, string[]>>>();
            var normalEventKey  = (uint)0;      // zero as an easy mark of invalid nextEventKey value
            foreach (var item in SubEvents)
            {
                if (item.IsSelected)
                {
                    normalEventKey  = (uint)(item.Checkable ? item.Key : 0);
                    events.Add(new Tuple<uint, Tuple<string, string[]>>(normalEventKey, item.GetEvent()));
                }
            }
            // When nothing is selected, a lone auto-set sub-event is sent anyway.
            if (events.Count == 0 && SubEvents.Count == 1 && SubEvents[0].AutoSet == true)
            {
                normalEventKey  = (uint)(SubEvents[0].Checkable ? SubEvents[0].Key : 0);
                events.Add(new Tuple<uint, Tuple<string, string[]>>(normalEventKey, SubEvents[0].GetEvent()));
            }
            foreach (var item in events)
            {
                NetRpcLib.EventKeyAndValues vals     = new NetRpcLib.EventKeyAndValues();

                vals.eventKey   = item.Item1;
                vals.eventId    = item.Item2.Item1;
                vals.values     = item.Item2.Item2;

                eventArgs.Add(vals);
            }

            normalEventKey      = (uint)(Checkable ? Key : 0);
            NetClientManager.sGet().compositeEventsChecked(normalEventKey, Id, eventArgs.ToArray());
        }       
        #endregion //Child Control helpers
    }
}
