using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Localization;
using FendeZa.Core.Save;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Simulation;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.UI;

public sealed partial class GameUi
{
}
