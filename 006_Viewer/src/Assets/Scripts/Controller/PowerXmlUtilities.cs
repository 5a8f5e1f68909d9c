/*
 * Converts between the SuperPowerXML model's vector classes and Unity's Vector2 and Vector3 by
 * copying each component one to one, with no scaling or axis change.
 */
using SuperPowerXML.Model;
using UnityEngine;


public static class PowerXmlUtilities
{
    /// <summary>
    /// A null argument throws on the first member access.
    /// </summary>
    public static Vector2 PVectorToVector2(SuperPowerXML.Model.PVector2D vec)
    {
        return new Vector2(vec.X,vec.Y);
    }
    public static Vector3 PVectorToVector3(SuperPowerXML.Model.PVector3D vec)
    {
        return new Vector3(vec.X,vec.Y,vec.Z);
    }

    public static PVector3D VectorToPVector3D(Vector3 vec)
    {
        return new PVector3D(vec.x,vec.y,vec.z);
    }
}
