/*
 * Child names are built from the mod name and the enum member, so renaming a member changes the
 * name that lookups such as Program's Rate search for. Render queues step by 10, starting at 3010.
 */
namespace Thoracle
{
    // Names and render order of the altar's child objects.
    public static class Registry
    {
        public enum ChildObject
        {
            OuterSphere,
            SacrificeHook,
            Atmosphere,
            StarField,
            Clouds,
            OceanSurface,
            OceanCup,
            ShipPivot,
            MiniKarve,
            Rain,
            Wind,
            Fog
        }

        public static string GetChildName(ChildObject childObject)
        {
            // Enum ToString gives the member name, so Rain becomes MOD_NAME followed by "_Rain".
            return ThoracleMod.MOD_NAME + "_" + childObject;
        }

        // Transparent queues, from the back of the vision to the front.
        public static int GetRenderQueue(ChildObject childObject)
        {
            switch (childObject)
            {
                case ChildObject.StarField: return 3010;
                case ChildObject.Atmosphere: return 3020;
                case ChildObject.Clouds: return 3030;
                case ChildObject.OceanCup: return 3040;
                case ChildObject.OceanSurface: return 3050;
                // ShipPivot and MiniKarve share one queue, 3060.
                case ChildObject.ShipPivot:
                case ChildObject.MiniKarve: return 3060;
                case ChildObject.Rain: return 3070;
                case ChildObject.Wind: return 3080;
                case ChildObject.Fog: return 3090;
                case ChildObject.SacrificeHook: return 3100;
                // Only OuterSphere reaches the default, so it draws last at 3110.
                default: return 3110;
            }
        }
    }
}
