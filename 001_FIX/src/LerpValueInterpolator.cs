/*
 * A ValueInterpolator whose factory supplies the sine curve, so the value eases out instead of
 * moving linearly.
 */
namespace FIX
{
    public class LerpValueInterpolator : ValueInterpolator {

        public override Interpolator InstantiateValueInterpolator() =>
        new SineInterpolator();

    }//class LerpValueInterpolator


}
