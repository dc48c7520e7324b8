/*
 * Animates a 'value' property, found by reflection on the Slider component, from its current
 * reading to a target over Duration seconds. SetTargetValue fixes the curve's range and records
 * the start time. Update then normalizes Time.time and writes the curve's output until the
 * normalized time reaches 1. A NaN start time means no animation is running, and every path that
 * ends an animation clears it and raises OnAnimationEnd.
 */
using System;
using System.Reflection;
using UnityEngine;


namespace FIX
{
    public class ValueInterpolator : MonoBehaviour, IValueInterpolator
    {
        public Component Slider;
        public double Duration = 1.0;

        protected TimeNormalizer __timeNormalizer = new TimeNormalizer();
        protected Interpolator __valueInterpolator;
        protected PropertyInfo __valueProperty = null;
        protected bool __animating = false;

        public ValueInterpolator() {
            // These first handlers keep __animating in step with the two events, and later
            // subscribers are added alongside them.
            OnAnimationStart = () => { __animating = true; };
            OnAnimationEnd = () => { __animating = false; };
            // The curve comes from a virtual factory called in the constructor, so a subclass
            // picks the curve by overriding InstantiateValueInterpolator.
            __valueInterpolator = InstantiateValueInterpolator();
        }
        
        public event AnimateStateChange OnAnimationStart;
        public event AnimateStateChange OnAnimationEnd;
        public delegate void AnimateStateChange();

        public virtual Interpolator InstantiateValueInterpolator() =>
        new LinearInterpolator();


        public virtual void Awake() {
            // The property is looked up once in Awake; a component without "value" leaves
            // __valueProperty null and all sets are ignored.
            if (Slider != null) { __valueProperty = Slider.GetType().GetProperty("value"); }
        }

        public virtual void Update() {
            if (Slider != null) {
                if (!double.IsNaN(__timeNormalizer.Start)) {

                    // Duration is read again every frame, so changing it mid-animation rescales
                    // the progress that remains.
                    __timeNormalizer.Duration = Duration;
                    double t = __timeNormalizer.Normalize(Time.time);

                    // Example: start 4.0, Duration 1.0 and Time.time 4.25 give t 0.25, and a
                    // linear curve from 0 to 100 then writes 25. Past 1, t is clamped, so the last
                    // write is exactly the target.
                    if (t >= 1.0) {
                        t = 1.0;
                        __timeNormalizer.Start = double.NaN;
                        OnAnimationEnd();
                    }
                    __setValue(__valueInterpolator.Interpolate(t));
                }
            }

        }

        public double TargetValue {
            get => __valueInterpolator.End;
            set => SetTargetValue(value);
        }
        /// <summary>
        /// The interface member reads and writes the public field.
        /// </summary>
        double IValueInterpolator.Duration {
            get => Duration;
            set => Duration=value;
        }
        public bool Animating => __animating;


        public void CancelInterpolation() {
            // Jumps a running animation to its end value and raises OnAnimationEnd; with none
            // running there is nothing to cancel.
            if (double.IsNaN(__timeNormalizer.Start)) { return; }
            __setValue(TargetValue);
            __timeNormalizer.Start = double.NaN;
            OnAnimationEnd();
        }
        public void SetTargetValue(double v, bool animate=true) {
            if(animate && __valueProperty != null) {
                // The range starts from the current reading, so a new target set mid-animation
                // continues from wherever the value is now.
                __valueInterpolator.SetRange(__getValue(), v);
                __timeNormalizer.Start = Time.time;
                OnAnimationStart();
            }
            else {
                // A running animation ends here, so its end subscribers are told.
                bool wasAnimating = !double.IsNaN(__timeNormalizer.Start);
                __setValue(v);
                __timeNormalizer.Start = double.NaN;
                if (wasAnimating) { OnAnimationEnd(); }
            }
        }

        protected virtual void __setValue(double v) {
            // The value is boxed as a float, so the property must accept a float.
            if (Slider != null && __valueProperty != null) { __valueProperty.SetValue(Slider, (float)v); }
        }
        protected virtual double __getValue() =>
            __valueProperty == null ? double.NaN : (float)__valueProperty.GetValue(Slider);
    }//class ValueInterpolator


}
