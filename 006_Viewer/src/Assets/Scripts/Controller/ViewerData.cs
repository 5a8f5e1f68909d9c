/*
 * Describes a texture atlas: where its texture comes from, its shader and size, and a list of
 * entries with position, size, offset, original size, border and rotation flag.
 */
using SuperPowerXML.Model;
using System.Collections.Generic;
using UnityEngine;

public class AtlasData
{
    public class Information
    {
        private bool _rotated;
        public string Name { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public Vector2 Offset { get; set; }
        public Vector2 OriginalSize { get; set; }
        public Vector4 Border { get; set; }
        public bool Rotated { get { return _rotated; } set { _rotated = value; } }
    }
    public string AtlasName { get; set; }
    public string Texture { get; set; }
    public string TexturePath { get; set; }
    public bool FromResources { get; set; }
    public string Shader { get; set; }
    public bool Preserve { get; set; }
    public Vector2 Size { get; set; }
    public List<AtlasData.Information> Informations { get; set; }
    public AtlasData()
    {
        // The list starts empty so entries can be added without a null check.
        Informations = new List<Information>();
    }
}
