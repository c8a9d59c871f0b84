// Stand-in for SciChart (Abt.Controls.SciChart.Utility.Mouse), written for this project: what a
// surface calls on its chart modifier when the mouse acts on it.
namespace Abt.Controls.SciChart.Utility.Mouse
{
    public interface IReceiveMouseEvents
    {
        bool IsEnabled { get; }

        void OnModifierMouseDown(ModifierMouseArgs e);
        void OnModifierMouseMove(ModifierMouseArgs e);
        void OnModifierMouseUp(ModifierMouseArgs e);
        void OnModifierDoubleClick(ModifierMouseArgs e);
    }
}
