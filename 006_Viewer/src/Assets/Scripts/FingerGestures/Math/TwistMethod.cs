using UnityEngine;
using System.Numerics;

/// <summary>
/// Pivot or standard two finger twist algorithms
/// </summary>
public enum TwistMethod
{
    /// <summary>
    /// Standard is 0, the default for an unassigned TwistMethod field.
    /// </summary>
    Standard,
    Pivot
}
