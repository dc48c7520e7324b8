/*
 * Base for easing curves: TransformT reshapes normalized time, and Interpolate maps the result
 * onto a start-to-end range.
 */
using System;


namespace FIX
{
public abstract class Interpolator
{
    protected double __start, __end;

    /// <summary>
    /// NaN in both fields means no range is set. SetRange rejects NaN, so HasRange only needs to
    /// check the start.
    /// </summary>
    public Interpolator() {
        __start = double.NaN;
        __end = double.NaN;
    }

    public double Start => __start;
    public double End => __end;

    public abstract double TransformT(double t);

    public virtual void SetRange(double start, double end) {
        if (double.IsNaN(start) || double.IsNaN(end)) {
            throw new ArgumentException();
        }
        __start = start;
        __end = end;
    }
    public virtual void UnsetRange() {
        __start = double.NaN;
        __end = double.NaN;
    }
    public virtual bool HasRange() => !double.IsNaN(__start);

    /// <summary>
    /// Example: a range of 2 to 6 on a linear curve at t 0.25 gives 2 + 4 * 0.25 = 3.
    /// </summary>
    public virtual double Interpolate(double t) =>
        __start + (__end - __start) * TransformT(t);


}//class Interpolator




}//namespace
