/*
 * An asset holding two arrays of onmyo entries, one for yin and one for yang.
 */
using UnityEngine;

public class OnmyoDB : ScriptableObject {
	public OnmyoData[] dbYin;
	public OnmyoData[] dbYan;
}
