// Stand-in for an Eto platform (headless, no window is drawn). Eto.Forms 2.13 ships no platform
// that can run here, so this one answers every Eto handler interface with an in-memory handler
// (Handler.cs) and lets the program's own forms, dialogs and menus run unchanged. Create it with
// new Application("Eto.Headless.HeadlessPlatform, Eto.Headless"); drive it through Headless.
using System.Linq;

namespace Eto.Headless
{
    public class HeadlessPlatform : Platform
    {
        public override string ID => "Headless";

        public override bool IsDesktop => true;

        public HeadlessPlatform()
        {
            var handlers = typeof(Platform).Assembly.GetTypes()
                .Where(t => t.IsInterface && t.IsVisible && t.IsNested && t.Name.EndsWith("Handler"));
            foreach (var type in handlers)
                Add(type, () => Handler.Create(type));
        }
    }
}
