/*
 * Moves a value toward a target, either animated over Duration or set at once.
 */
namespace FIX
{
public interface IValueInterpolator
{

    double Duration { get; set; }
    double TargetValue { get; set; }

    void SetTargetValue(double v, bool animate=true);
    void CancelInterpolation();
}






}//namespace
