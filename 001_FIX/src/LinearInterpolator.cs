namespace FIX
{
public class LinearInterpolator : Interpolator
{
    /// <summary>
    /// Identity curve: value moves at constant speed.
    /// </summary>
    public override double TransformT(double t) => t; //간단.

}//class LinearInterpolator








}//namespace
