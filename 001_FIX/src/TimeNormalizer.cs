/*
 * Gives the elapsed fraction of Duration since Start; for example, Start 10, Duration 2 and time
 * 11 give 0.5. Any NaN field makes the result NaN.
 */
namespace FIX
{
public class TimeNormalizer
{
    public double Start, Duration;
    public TimeNormalizer() {
        Start = double.NaN;
        Duration = double.NaN;
    }
    public void Reset() {
        Start = double.NaN;
        Duration = double.NaN;
    }
    public double Normalize(double t) => (t - Start) / Duration;

}//class TimeNormalizer

}//namespace
