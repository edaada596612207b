/*
 * Both init-only delegates default to null, so each must be assigned before it is invoked.
 */
using System;

namespace FendeZa.UI;

/// <summary>穿透教程遮罩，操作真实游戏窗口。</summary>
public sealed class TutorialHostActions
{
    public Action<DepartmentTab> SwitchTab { get; init; } = null!;
    public Action PrepareCorridorBuild { get; init; } = null!;
}
