/*
 * Holds a value between a min and a max. OnUnderflow or OnOverflow fires when an update lands on a
 * bound, and OnChange fires when Value is assigned. Changing the range re-checks the current value
 * against the new bounds.
 */
using System;

namespace FIX.SpaceJumper
{
    public class RangedPoint
    {
        public delegate void Handler();
        public Handler OnChange;
        public Handler OnOverflow;
        public Handler OnUnderflow;

        protected double __value;
        protected double __min;
        protected double __max;

        public RangedPoint() {
            // Handlers start as no-ops so they can be invoked without null checks. Assigning a
            // handler replaces the default rather than adding to it.
            OnChange = __onHandle;
            OnOverflow = __onHandle;
            OnUnderflow = __onHandle;

            // While min and max are both 0, AtMin and AtMax are both true and Ratio is 0/0, which
            // is NaN.
            __value = 0.0;
            __min = 0.0;
            __max = 0.0;
        }

        public double Value {
            get => __value;
            set {
                // The bound handler fires before OnChange, and OnChange fires even when the stored
                // value does not move.
                __update(value);
                OnChange();
            }
        }

        public double Min => __min; 
        public double Max => __max; 
        public bool AtMin => __min == __value; 
        public bool AtMax => __max == __value; 
        /// <summary>
        /// Example: max 10 and value 5 give 0.5.
        /// </summary>
        public double Ratio => __value / __max;

        
        /// <summary>
        /// Writes the value directly and raises only OnOverflow, not OnChange.
        /// </summary>
        public void Maximize() {
            __value = __max;
            OnOverflow();
        }
        public void Minimize() {
            __value = __min;
            OnUnderflow();
        }

        public void SetRange(double min, double max, double? v=null) {
            __setRange(min, max);
            if (v.HasValue) {
                // Only OnChange fires here, even when v lands on a bound.
                __value = Snart.SnartMath.Clamp(__min, __max, v.Value);
                OnChange();
            }
        }

        protected void __update(double v) {
            __value = Snart.SnartMath.Clamp(__min, __max, v);
            // The min check comes first, although with min < max a value cannot equal both bounds.
            if(__value==__min) {
                OnUnderflow();
            } else if(__value==__max) {
                OnOverflow();
            }
        }
        protected void __update() => __update(__value);
        protected void __setRange(double min, double max) {
            // Equal or reversed bounds throw ArgumentException before any field changes.
            if(min==max || min > max) {
                throw new ArgumentException();
            }
            __min=min;
            __max=max;
            __update();
        }
        private void __onHandle() {}
    }//class RangedPoint
}//NS
