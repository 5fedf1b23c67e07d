/*
 * Base view model for one named CTG parameter. It holds the parameter's id plus selection and
 * visibility flags, and converts to and from the CtgParam record used in the XML model. Derived
 * types supply the value as text through ValueString and DefaultString. Obj and DefaultObj copy
 * that text together with the id.
 */
using ElteNoPublic.Tools;
using Zalrevel.ScenarioFileLib;

using CtgStreaming;
using LiquidTechnologies.Runtime;

namespace FensaRel.Ctg
{
    public class CtgParameter_VM : CtgBase_VM
    {
        private bool _isSelected;
        private string _id = "";
        private bool _isVisible = true;

        public CtgParameter_VM(string id)
        {
            Id = id;
        }

        #region id
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }
        #endregion

        #region selected
        public virtual bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
                // Both flags also raise a Value change, so bindings that show the value refresh
                // when either flag flips.
                NotifyPropertyChanged("Value");
            }
        }
        #endregion

        #region visible
        /// <summary>
        /// An object is not allowed to play if it is not visible
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
                NotifyPropertyChanged("Value");
            }
        }
        #endregion

        #region ResetToDefault
        protected virtual void ResetToDefault()
        {
        }
        #endregion

        #region Primitive value

        /// <summary>
        /// The base type has no value: reads return null and writes are ignored. Obj and DefaultObj
        /// carry a value only once these are overridden.
        /// </summary>
        public virtual string ValueString
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public virtual string DefaultString
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region Xml

        #region Obj
        /// <summary>
        /// Get and set an object that represents the xml
        /// </summary>
        public CtgParam Obj
        {
            get
            {
                // Builds a new record on every read, so edits to the returned record do not reach
                // this object.
                return new CtgParam
                    {
                        Id = Id,
                        PrimitiveValue = ValueString
                    };
            }

            set
            {
                // A record with a different id is ignored and the value left unchanged. A null
                // record throws when its Id is read.
                if (Id != value.Id)
                    return;

                ValueString = value.PrimitiveValue;
            }
        }
        #endregion

        #region EmptyObj
        /// <summary>
        /// Get an object holding the default value of the parameter
        /// </summary>
        public CtgParam DefaultObj
        {
            get
            {
                return new CtgParam
                {
                    Id = Id,
                    PrimitiveValue = DefaultString
                };
            }
        }
        #endregion

        #endregion
    }
}
