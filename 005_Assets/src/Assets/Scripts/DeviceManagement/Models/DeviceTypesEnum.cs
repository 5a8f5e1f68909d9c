/*
 * Device platform codes with explicit values starting at 1, so no member equals the default 0.
 */
using UnityEngine;

namespace CalraTo.DeviceManagement.Models
{
    public enum DeviceTypesEnum
    {
        Android = 1,
        iOS = 2,
        Windows = 3,
        MacOS = 4,
        Linux = 5,
        Web = 6,
    }
}
