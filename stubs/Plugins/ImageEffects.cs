// Stand-in for Unity's standard-asset image effects (Vignetting, Fisheye, TwirlEffect, VortexEffect, ColorCorrectionCurves): camera scripts that keep their settings and draw nothing.
using UnityEngine;

public class Vignetting : MonoBehaviour
{
	public float intensity = 0.375f;
}

public class Fisheye : MonoBehaviour
{
	public float strengthX = 0.05f;
	public float strengthY = 0.05f;
}

public class TwirlEffect : MonoBehaviour
{
	public float angle = 50f;
}

public class VortexEffect : MonoBehaviour
{
	public float angle = 50f;
}

public class ColorCorrectionCurves : MonoBehaviour
{
	public float saturation = 1f;
}
