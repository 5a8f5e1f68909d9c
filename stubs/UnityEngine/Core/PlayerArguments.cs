// Stand-in for the Unity player's build: the scenes of the build and what they hold, from the player's command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class UnityPlayerLoop
    {
        // Boots from the player's arguments: --scene NAME=Comp,..., --with PATH=Comp,..., --set PATH.FIELD=VALUE, @FILE (the same
        // arguments from a file, an option and its value a line, # comments; a relative path from the repository too), and
        // the first scene's root components. The --with entries of one path add up.
        public static void Boot(Assembly game, IList<string> args)
        {
            var roots = new List<string>();
            var scenes = new List<KeyValuePair<string, string[]>>();
            var with = new Dictionary<string, string[]>();
            var set = new List<string>();
            var all = Expand(args).ToList();
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i] == "--set" && i + 1 < all.Count) set.Add(all[++i]);
                else if ((all[i] == "--scene" || all[i] == "--with") && i + 1 < all.Count)
                {
                    var pair = all[++i].Split('=', 2);
                    var comps = pair.Length > 1 ? pair[1].Split(',', StringSplitOptions.RemoveEmptyEntries) : new string[0];
                    if (all[i - 1] == "--scene") scenes.Add(new KeyValuePair<string, string[]>(pair[0], comps));
                    else with[pair[0]] = with.TryGetValue(pair[0], out var before) ? before.Concat(comps).ToArray() : comps;
                }
                else roots.Add(all[i]);
            }
            Boot(game, roots, scenes, with, set);
        }

        private static IEnumerable<string> Expand(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                if (!arg.StartsWith("@")) { yield return arg; continue; }
                string file = arg.Substring(1);
                if (!File.Exists(file)) file = Path.Combine(Application.ProjectRoot, file);
                foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                    foreach (var part in line.StartsWith("--") ? line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) : new[] { line })
                        yield return part.Trim();
            }
        }
    }
}
