// Namespaces that files import with a using directive but that hold none of the project's types
// here. Declaring them lets those directives compile.
namespace Util { }
namespace Utility { }
namespace EntitySystem { }
namespace Meldatec.EntityEffects.FluidEffectComponents.Velocity { }
namespace Meldatec.Loot { }
namespace Assets.Scripts.Game.Entities.Networking { }
namespace Assets.Scripts.Core.AI { }
namespace Assets.Scripts.Core.Animations { }
namespace Assets.Scripts.Core.Entities.Effects { }
namespace Assets.Scripts.Core.Features.UserInterface { }
namespace Assets.Scripts.Core.Map { }
namespace Assets.Scripts.Core.Pooling { }
namespace Assets.Scripts.Core.Tools { }
namespace Assets.Scripts.Core.UserInterface.Elements { }
namespace Assets.Scripts.Core.World { }
namespace Assets.Scripts.Creatures { }
namespace Assets.Scripts.Crops { }
namespace Assets.Scripts.Equipment { }
namespace Assets.Scripts.Events { }
namespace Assets.Scripts.Inventory { }
namespace Assets.Scripts.Material { }
namespace Assets.Scripts.Utils.PropertyAttributes { }
namespace Assets.Scripts.WorldObjects.Placeable { }
