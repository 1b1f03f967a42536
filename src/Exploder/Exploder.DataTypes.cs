/*
 * Option enums for when objects are deactivated and how they fade out.
 */
using UnityEngine;
using Exploder.Core;

namespace Exploder
{
    public enum DeactivateOptions { Never, OutsideOfCamera, Timeout };
    public enum FadeoutOptions { None, FadeoutAlpha, ScaleDown };
    
}
