/*
 * A key and value pair attached to a shape, with a behaviour type and a string dictionary of extra
 * properties that starts empty.
 */
using System;
using System.Collections.Generic;

namespace SuperPowerXML.Model {
    public class PShapeBehaviour {

        public PShapeBehaviour()
        {
            Properties = new Dictionary<string, string>();
        }

        public string Key { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public string Value { get; set; }
        public BehaviourType Type { get; set; }
    }

}
