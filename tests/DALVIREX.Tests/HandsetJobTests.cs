/*
 * Drives the first CAN handset and the combination buttons through their tree menus and dialogs,
 * then checks the model fields that each choice sets. The base constructor does File → New before
 * every test, so this constructor enables handset 0 again each time. EnabledButton enables every
 * unused button as latching before it returns one, so button tests start from an enabled button
 * whose mode they can change. Dialogs are answered by setting dialogs.Answer before the click that
 * opens them. For the colour picker and the group editor, the answer reaches into the form and
 * clicks it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DALVIREX;
using Xunit;

/// <summary>
/// The jobs of the CAN handsets and the combination buttons.
/// </summary>
public class HandsetJobTests : WindowJobs
{
    /// <summary>
    /// Reflection flags that reach private instance members such as frm_col.panel1 and
    /// Control.OnMouseHover.
    /// </summary>
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    private readonly McsDevice.mcs_can_handset handset;

    public HandsetJobTests(Window window) : base(window)
    {
        handset = window.Mcs.can_hs[0];
        Tree.Choose(handset.TitleNode, "Enable");
    }

    private McsDevice.mcs_can_btn EnabledButton(int index)
    {
        Tree.Choose(handset.btns_dis, "Enable all unused buttons as Latching");
        return handset.btns[index];
    }

    [Fact]
    public void The_handset_style_shows_only_its_buttons()
    {
        Assert.True(Tree.Choose(handset.Style.Node, "4 Button"));

        // A node left out of the tree has a null TreeView. With the 4 Button style, index 3 (the
        // fourth button) is shown and index 4 is not.
        Assert.NotNull(handset.btns[3].TitleNode.TreeView);
        Assert.Null(handset.btns[4].TitleNode.TreeView);
    }

    [Fact]
    public void Unused_buttons_are_enabled_together()
    {
        Assert.True(Tree.Choose(handset.btns_dis, "Enable all unused buttons as Momentary"));

        Assert.All(handset.btns, b => Assert.True(b.enable));
        // The momentary mode is checked on button 0 only, as a sample of the group choice.
        Assert.Equal(McsDevice.mcs_can_btn.btn_mode_momentary, handset.btns[0].mode8);
    }

    [Fact]
    public void A_button_mode_is_chosen()
    {
        McsDevice.mcs_can_btn button = EnabledButton(0);

        Assert.True(Tree.Choose(button.TitleNode, "Momentary"));

        Assert.Equal(McsDevice.mcs_can_btn.btn_mode_momentary, button.mode8);
    }

    [Fact]
    public void A_button_is_renamed()
    {
        McsDevice.mcs_can_btn button = EnabledButton(1);
        dialogs.Answer = Tree.Type("Beacons");

        Assert.True(Tree.Choose(button.TitleNode, "Rename"));

        Assert.Equal("Beacons", button.info.userName);
    }

    [Fact]
    public void Two_buttons_are_swapped_after_a_yes()
    {
        // Only button 2 is returned, but the call enables all unused buttons, so button 5 is also
        // enabled and can be offered as a swap target.
        McsDevice.mcs_can_btn first = EnabledButton(2), second = handset.btns[5];
        first.info.userName = "Siren";
        second.info.userName = "Lights";
        dialogs.Answer = Tree.Press("Yes");

        // The Swap entry is a three-level path: Swap, then the handset's full name, then the
        // target button's full name. After the Yes, the user names trade places between slots 2
        // and 5.
        Assert.True(Tree.Choose(first.TitleNode, "Swap/" + handset.info.fullName + "/" + second.info.fullName));

        Assert.Equal("Lights", handset.btns[2].info.userName);
        Assert.Equal("Siren", handset.btns[5].info.userName);
    }

    [Fact]
    public void A_button_colour_is_picked()
    {
        McsDevice.mcs_can_btn button = EnabledButton(3);
        dialogs.Answer = form =>
        {
            if (!(form is frm_col colours)) return false;
            Panel panel = (Panel)typeof(frm_col).GetField("panel1", Any).GetValue(colours);
            Rectangle swatch = colours.bright[5].rect;
            // Maps the swatch centre from the background image's pixels to the panel's size. For
            // example, a centre at x 40 in a 200-pixel image on a 100-pixel panel gives (40 * 100)
            // / 200 = 20.
            Point at = new Point((swatch.X + swatch.Width / 2) * panel.Width / panel.BackgroundImage.Width,
                                 (swatch.Y + swatch.Height / 2) * panel.Height / panel.BackgroundImage.Height);
            Tree.MouseClick(panel, at.X, at.Y);
            return true;
        };

        Tree.Click(button.on_state.Node);

        // Picking bright swatch 5 stores index 5 as the on-state colour.
        Assert.Equal(5, button.on_state.Colour);
    }

    [Fact]
    public void An_advanced_combination_button_shows_four_states()
    {
        McsDevice.mcs_grp_btn group = window.Mcs.GroupButtons[0];
        Tree.Choose(group.TitleNode, "Enable");
        // Before the type changes, the fourth state is not in the tree.
        Assert.Null(group.states[3].TitleNode.TreeView);

        Assert.True(Tree.Choose(group.group_type.Node, "Advanced Multi-State"));

        Assert.NotNull(group.states[3].TitleNode.TreeView);
    }

    [Fact]
    public void A_handset_button_is_added_to_a_combination_state()
    {
        EnabledButton(0);
        McsDevice.mcs_grp_btn group = window.Mcs.GroupButtons[1];
        Tree.Choose(group.TitleNode, "Enable");
        dialogs.Answer = form =>
        {
            if (!(form is frm_group_edit edit)) return false;
            // Clicks the top-left cell of the grid. The assertion below reads this click as bit 0
            // of hs_group[0] for the edited state.
            Tree.MouseClick(edit.btnCol[0, 0], 1, 1);
            edit.Close();
            return true;
        };

        Assert.True(Tree.Choose(group.states[1].TitleNode, "Edit Grouped Buttons..."));

        // Masking with 1 checks bit 0 only, whatever the other bits hold.
        Assert.Equal(1, group.states[1].hs_group[0] & 1);

        // The setup screen has no group to describe under the pointer.
        using (frm_group_edit setup = new frm_group_edit(window.Mcs))
            typeof(Control).GetMethod("OnMouseHover", Any).Invoke(setup.btnCol[0, 0], new object[] { EventArgs.Empty });
    }
}
