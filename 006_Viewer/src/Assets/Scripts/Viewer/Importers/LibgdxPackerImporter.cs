/*
 * Reads a libGDX texture-packer atlas text file, from disk or from a Unity Resources TextAsset,
 * into a list of AtlasData pages, each with its texture name, pixel size and named regions. Import
 * walks the lines with a small state counter. A blank line starts a page, and the next lines give
 * the texture name and size. Later lines either name a region or set one of its properties through
 * ParseVector2, ParseVector4 or bool.Parse. For Resources loads, every page then gets the folder
 * part of the atlas path as its TexturePath.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

namespace CalraTo.Viewer.Importers
{
    public class LibgdxPackerImporter : IImporter
    {
        /// <summary>
        /// Splits on commas, skipping empty parts, and trims each part. On any failure the error is
        /// logged and the components parsed so far are kept, with the rest left at 0, so "1,2"
        /// gives (1, 2, 0, 0).
        /// </summary>
        private Vector4 ParseVector4(string data)
        {
            float x = 0, y = 0, z = 0, w = 0;

            try
            {
                String[] values = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                x = float.Parse(values[0].Trim());
                y = float.Parse(values[1].Trim());
                z = float.Parse(values[2].Trim());
                w = float.Parse(values[3].Trim());
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Works like ParseVector4 with two components: " 5, 7" gives (5, 7), and a bad value logs
        /// an error and yields zeros from that component on.
        /// </summary>
        private Vector2 ParseVector2(string data)
        {
            float x = 0, y = 0;

            try
            {
                String[] values = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                x = float.Parse(values[0].Trim());
                y = float.Parse(values[1].Trim());
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            return new Vector2(x, y);
        }

        public List<AtlasData> Import(string path, bool fromResources)
        {
            // Returned unchanged for an empty path; if parsing throws, it is returned with
            // whatever pages were built up to then.
            List<AtlasData> atlasDatas = new List<AtlasData>();

            if (string.IsNullOrEmpty(path))
            {
                return atlasDatas;
            }

            // state counts header lines: 0 is the leading line, 1 the texture name, 2 the size
            // line, 3 and 4 are skipped, and from 5 on lines belong to regions.
            int informationFirstRow = 5;
            int state = 0;

            // The region that property lines are applied to; a property line before any region
            // name finds it null, throws, and ends parsing.
            AtlasData.Information information = null;
            AtlasData atlasData = null;

            try
            {
                string[] lines = null;

                if (fromResources)
                {
                    // The TextAsset bytes are read line by line, letting StreamReader pick the
                    // encoding from a byte order mark.
                    MemoryStream stream = new MemoryStream(Resources.Load<TextAsset>(path).bytes);
                    StreamReader reader = new StreamReader(stream, true);

                    List<string> list = new List<string>();
                    while (reader.Peek() >= 0)
                    {
                        list.Add(reader.ReadLine());
                    }

                    reader.Close();
                    stream.Close();

                    lines = list.ToArray();
                }
                else
                {
                    lines = File.ReadAllLines(path);
                }

                foreach (string line in lines)
                {
                    // Starts a new page: the line is its texture name, and the page is added to
                    // the result before its size and regions are filled in.
                    if (state == 1)
                    {
                        atlasData = new AtlasData();
                        atlasData.Texture = line;
                        atlasData.FromResources = fromResources;

                        atlasDatas.Add(atlasData);
                        state++;
                    }
                    else if (state < informationFirstRow)
                    {
                        if (state == 2)
                        {
                            // Expects "size: W,H", so "size: 1024,512" gives Size (1024, 512).
                            string[] data = line.Replace("size: ", "").Split(',');

                            int x = Convert.ToInt32(data[0]);
                            int y = Convert.ToInt32(data[1]);

                            atlasData.Size = new Vector2(x, y);
                        }

                        state++;
                    }
                    else
                    {
                        // A blank line ends the page; setting state back to 1 makes the next line
                        // the texture name of a new page.
                        if (string.IsNullOrEmpty(line))
                        {
                            state = 1;
                        }
                        else
                        {
                            // Property lines are indented by two spaces, and splitting on ':'
                            // keeps that indent, so the case labels include it; keys that match no
                            // label are ignored.
                            string[] splitedLine = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                            if (splitedLine.Length > 1)
                            {
                                switch (splitedLine[0])
                                {
                                    case "  xy":
                                        information.Position = ParseVector2(splitedLine[1]);
                                        break;
                                    case "  size":
                                        information.Size = ParseVector2(splitedLine[1]);
                                        break;
                                    case "  orig":
                                        information.OriginalSize = ParseVector2(splitedLine[1]);
                                        break;
                                    case "  offset":
                                        information.Offset = ParseVector2(splitedLine[1]);
                                        break;
                                    case "  split":
                                        information.Border = ParseVector4(splitedLine[1]);
                                        break;
                                    case "  rotate":
                                        information.Rotated = bool.Parse(splitedLine[1]);
                                        break;
                                };
                            }
                            else
                            {
                                // A line without a colon starts a region named by the whole line,
                                // and the property lines after it fill that region.
                                information = new AtlasData.Information();
                                information.Name = line;
                                atlasData.Informations.Add(information);
                            }

                            state++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }

            if (fromResources)
            {
                // TexturePath is the path without its last segment: "Atlases/ui/main" gives
                // "Atlases" and "ui" joined with the platform separator, and a path with no
                // separator gives an empty string.
                string[] splitedPath = path.Split(new char[] { '/', '\\' });
                string texturePath = "";

                for (int i = 0; i < splitedPath.Length - 1; ++i)
                {
                    texturePath = Path.Combine(texturePath, splitedPath[i]);
                }

                atlasDatas.ForEach(x => x.TexturePath = texturePath);
            }

            return atlasDatas;
        }
    }
}
