/*
 * Ease-out curve: sin(πt/2) rises quickly and then flattens, so t 0.5 gives about 0.707.
 */
using System;


namespace FIX
{
class SineInterpolator : Interpolator
{
    public override double TransformT(double t) => Math.Sin(Math.PI * 0.5 * t);

}//class SineInterpolator


}
