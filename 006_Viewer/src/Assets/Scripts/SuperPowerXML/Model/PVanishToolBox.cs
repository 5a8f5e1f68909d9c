namespace SuperPowerXML.Model
{
    /// <summary>
    /// Tool box of a shape that vanishes
    /// </summary>
    public class PVanishToolBox : PDefaultToolBox
    {
        /// <summary>
        /// The values follow declaration order from 0, so Ascend is the default.
        /// </summary>
        public enum EnVanishType
        {
            Ascend,
            Fade,
            ScaleAndTurn,
            ScaleAndFade
        }

        public EnVanishType VanishType { get; set; }
    }
}
