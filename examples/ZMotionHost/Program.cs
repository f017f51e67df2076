// The host's part and no more: load the plug-in, register its [AutoRegister] modules in the
// container, make card 0 with the factory and run it against the controller at the given address.
using System.Reflection;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Plugin.SDK;
using Prism.Ioc;
using Prism.Modularity;

string address = args.Length > 0 ? args[0] : "127.0.0.1";

var container = new ContainerExtension();
var modules = Assembly.Load("Plugin.Motion.ZMotion").GetTypes()
    .Where(t => t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t) && t.IsDefined(typeof(AutoRegisterAttribute)))
    .Select(t => (IModule)Activator.CreateInstance(t)!)
    .ToList();
foreach (var module in modules) module.RegisterTypes(container);
foreach (var module in modules) module.OnInitialized(container);

var factory = (IMotionCardFactory)container.Resolve(typeof(IMotionCardFactory));
using var card = factory.CreateCard(0, address);
int code = card.Initialize();
if (code != 0)
{
    Console.WriteLine($"{address}: {card.ErrorMapper.ToResult(code, "connect failed")}");
    return 1;
}

Console.WriteLine($"{factory.CardType} card ({card.GetType().Name}) at {address}: {card.AxisCount} axes, {card.DiCount} inputs, {card.DoCount} outputs");
card.RelMove(0, 10, 0, 100, 1000, 1000);
var deadline = DateTime.UtcNow.AddSeconds(5);
while (card.GetAxisDone(0, out int done) == 0 && done == 0 && DateTime.UtcNow < deadline) Thread.Sleep(10);
card.RefreshAxes();
Console.WriteLine($"axis 0 at {card.Axes[0].PositionMm} mm");
card.Close();
return 0;
