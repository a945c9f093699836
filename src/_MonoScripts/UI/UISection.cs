using UnityEngine;

/// <summary>
/// Base of the sections shown in a UISectionPanel (UISectionContainer derives from it).
/// </summary>
public class UISection : MonoBehaviour
{
}
