using System;
using System.Collections.Generic;

namespace itask
{
    /// <summary>
    /// Props (name to value) that both scenes and units carry.
    /// </summary>
    internal class PropComponent : Component
    {
        private Dictionary<string, string> props = new Dictionary<string, string>();

        public Dictionary<string, string> Props
        {
            get { return props; }
        }

        public void setProp(string key, string value)
        {
            props[key] = value;
        }

        public string listProps()
        {
            return String.Join("\n", new List<string>(props.Keys).ToArray());
        }
    }

    internal class Unit : PropComponent
    {
        public string Type { get; set; }
    }

    internal class Scene : PropComponent
    {
        private Dictionary<string, Unit> units = new Dictionary<string, Unit>();

        public Dictionary<string, Unit> Units
        {
            get { return units; }
        }

        public void addUnit(Unit unit)
        {
            units[unit.Name] = unit;
        }

        public Unit getUnit(string unitName)
        {
            // Throws KeyNotFoundException for an unknown name, like Scenes.getScene.
            return units[unitName];
        }

        public string listUnits()
        {
            return String.Join("\n", new List<string>(units.Keys).ToArray());
        }
    }
}
