/*
 * UI tests that drive the client's `GameScene` with server packets and simulated mouse clicks,
 * then check the client packets captured by `ClientFixture`. The scene is static and shared by
 * every test, so the constructor rebuilds a known user, item list and inventory and hides the
 * dialogs before each test. `Click` sends a move, down, up and click sequence through the scene at
 * a control's centre and asserts that hit testing picks that control. Some tests move dialogs
 * apart so overlapping windows don't catch those clicks. Inventory grid cells map to bag slots
 * offset by six, so `Grid[2]` is slot 8.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Client;
using Client.MirControls;
using Client.MirScenes;
using Client.MirScenes.Dialogs;
using Xunit;
using S = ServerPackets;

public class ShopTests : IClassFixture<ClientFixture>
{
    /// <summary>
    /// Shared fixture whose `Receive` returns the next client packet sent, of the given type.
    /// </summary>
    private readonly ClientFixture _client;
    private static GameScene Scene => GameScene.Scene;

    /// <summary>
    /// xUnit runs this before each test, so state a test left in the shared scene is replaced here.
    /// </summary>
    public ShopTests(ClientFixture client)
    {
        _client = client;
        Scene.ProcessPacket(new S.UserInformation { ObjectID = 1, Name = "Tester", Gold = 5000 });
        Scene.ProcessPacket(new S.NewItemInfo { Info = new ItemInfo { Index = 1, Name = "Sword", Type = ItemType.Weapon, Price = 500, Durability = 5000 } });
        Scene.ProcessPacket(new S.NewItemInfo { Info = new ItemInfo { Index = 2, Name = "Potion", StackSize = 100, Price = 20 } });
        Scene.ProcessPacket(new S.NewItemInfo { Info = new ItemInfo { Index = 3, Name = "Ore", StackSize = 50, Price = 10 } });
        Scene.ProcessPacket(new S.NewItemInfo { Info = new ItemInfo { Index = 4, Name = "Pickaxe", Durability = 4000 } });
        Scene.ProcessPacket(new S.NewItemInfo { Info = new ItemInfo { Index = 6, Name = "Robe", Type = ItemType.Armour, Wardrobe = true } });
        // Items sit in slots 6 to 9, which the inventory grid shows as cells 0 to 3.
        UserItem[] inventory = new UserItem[46];
        inventory[6] = new UserItem { UniqueID = 101, ItemIndex = 2, Count = 30 };
        // The locked sword must not be staged for sale when clicked.
        inventory[7] = new UserItem { UniqueID = 102, ItemIndex = 1, Count = 1, Locked = true };
        inventory[8] = new UserItem { UniqueID = 103, ItemIndex = 3, Count = 20 };
        inventory[9] = new UserItem { UniqueID = 104, ItemIndex = 4, Count = 1, CurrentDura = 4000 };
        Scene.ProcessPacket(new S.UserInventory { Inventory = inventory, CraftBag = new UserItem[16], MaxBagWeight = 500 });
        foreach (MirControl dialog in new MirControl[] { Scene.NPCDialog, Scene.NPCShopDialog, Scene.InventoryDialog, Scene.NewCraftDialog, Scene.CodexDialog, Scene.WardrobeDialog })
            dialog.Hide();
        // Clears any item still held from a previous test, so the next click is not read as a
        // drop.
        GameScene.SelectedCell = null;
    }

    // A left click through the scene at the control's centre, as the window hands it on.
    private static void Click(MirControl control)
    {
        // Centre of the control in screen coordinates.
        Point at = new Point(control.DisplayLocation.X + control.Size.Width / 2, control.DisplayLocation.Y + control.Size.Height / 2);
        var e = new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0);
        // Kept in step with the event, so code that reads the global mouse position sees the same
        // point.
        CMain.MPoint = at;
        Scene.OnMouseMove(e);
        // Fails early if another dialog covers the target, rather than sending the click
        // elsewhere.
        Assert.Same(control, MirControl.MouseControl);
        Scene.OnMouseDown(e);
        Scene.OnMouseUp(e);
        Scene.OnMouseClick(e);
    }

    /// <summary>
    /// Takes the newest message box, the one a click has just opened.
    /// </summary>
    private static void ClickYes() => Click(Scene.Controls.OfType<MirMessageBox>().Last().YesButton);

    /// <summary>
    /// Opens the merchant page, loads two goods (potion 900 and sword 901), then sends the sell
    /// list, and requires both the page and the shop to be showing.
    /// </summary>
    private void OpenShop()
    {
        Scene.ProcessPacket(new S.NPCResponse { ObjectID = 50, Name = "Merchant", Page = new List<string> { "Hello." } });
        Scene.ProcessPacket(new S.NPCGoods
        {
            List = new List<UserItem> { new UserItem { UniqueID = 900, ItemIndex = 2, Count = 1 }, new UserItem { UniqueID = 901, ItemIndex = 1, Count = 1 } },
            ShopItemCount = 2,
        });
        Scene.ProcessPacket(new S.NPCSell { AcceptedTypes = new List<ItemType>() });
        Assert.True(Scene.NPCDialog.Visible && Scene.NPCShopDialog.Visible);
    }

    [Fact]
    public void ShopBuysTheChosenQuantityOrOneAfterYes()
    {
        OpenShop();
        var shop = Scene.NPCShopDialog;
        Click(shop.BuyCells.First(x => x.Item.ItemIndex == 2));
        // The quantity box is private, so reflection is used to reach it.
        var box = (MirTextBox)typeof(NPCShopDialog).GetField("_buyQuantityInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shop);
        box.Text = "12";
        // `OnKeyPress` is protected on the Windows Forms control; invoking it with Enter submits
        // the typed quantity as a real keypress would.
        typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box.TextBox, new object[] { new KeyPressEventArgs((char)Keys.Enter) });
        ClickYes();
        var buy = _client.Receive<ClientPackets.BuyItem>();
        // `ItemIndex` carries the shop entry's `UniqueID`, 900, together with the quantity 12 that
        // was typed.
        Assert.Equal((900ul, 12u, PanelType.Buy), (buy.ItemIndex, buy.Count, buy.Type));

        // No quantity is entered for the sword, so the purchase goes through with a count of 1.
        Click(shop.BuyCells.First(x => x.Item.ItemIndex == 1));
        ClickYes();
        buy = _client.Receive<ClientPackets.BuyItem>();
        Assert.Equal((901ul, 1u), (buy.ItemIndex, buy.Count));
    }

    [Fact]
    public void BuybackKeepsTheShopOpenAndAnotherNpcPageClosesIt()
    {
        OpenShop();
        Click(Scene.NPCShopDialog.BuyBackButton);
        Assert.Equal("[@BUYBACK]", _client.Receive<ClientPackets.CallNPC>().Key);
        Scene.ProcessPacket(new S.NPCResponse { ObjectID = 50, Name = "Merchant", Page = new List<string>() });
        Assert.True(Scene.NPCShopDialog.Visible);

        Scene.ProcessPacket(new S.NPCResponse { ObjectID = 50, Name = "Merchant", Page = new List<string>() });
        Assert.False(Scene.NPCShopDialog.Visible);
    }

    [Fact]
    public void StagedInventoryItemsAreSoldAndLeaveTheBag()
    {
        OpenShop();
        var shop = Scene.NPCShopDialog;
        Click(shop.SellTabButton);
        Scene.InventoryDialog.Show();
        Click(Scene.InventoryDialog.Grid[0]);
        // The sword in this cell is locked, so only the potion (101) is staged.
        Click(Scene.InventoryDialog.Grid[1]);
        Assert.Equal(new ulong[] { 101 }, NPCShopDialog.SellSlots.Where(x => x != null).Select(x => x.UniqueID));
        // A staged item's cell is locked while it waits in a sell slot.
        Assert.True(Scene.InventoryDialog.Grid[0].Locked);

        Click(shop.SellItemsButton);
        var sell = _client.Receive<ClientPackets.SellItem>();
        Assert.Equal((101ul, 30u), (sell.UniqueID, sell.Count));
        // A successful reply empties the bag slot, clears the static sell slots and unlocks the
        // cell.
        Scene.ProcessPacket(new S.SellItem { UniqueID = 101, Count = 30, Success = true });
        Assert.Null(GameScene.User.Inventory[6]);
        Assert.All(NPCShopDialog.SellSlots, Assert.Null);
        Assert.False(Scene.InventoryDialog.Grid[0].Locked);
    }

    [Fact]
    public void CraftSendsTheRingsSourceSlotsOnlyWhenEveryRequiredSlotIsFilled()
    {
        // The recipe comes after the goods, and its category replaces the item type's.
        Scene.ProcessPacket(new S.CraftGoods { List = new List<UserItem> { new UserItem { UniqueID = 700, ItemIndex = 1, Count = 1 } }, Categories = new List<string> { "Weapons" } });
        Scene.ProcessPacket(new S.RecipeInfo
        {
            Info = new ClientRecipeInfo
            {
                Item = new UserItem { UniqueID = 700, ItemIndex = 1, Count = 1 },
                Tools = new List<UserItem> { new UserItem { ItemIndex = 4, Count = 1 } },
                Ingredients = new List<UserItem> { new UserItem { ItemIndex = 3, Count = 5 } },
                AllowBoost = true,
                Category = "Weapons",
            }
        });
        var craft = Scene.NewCraftDialog;
        craft.Show();
        // Places the two dialogs apart so each click lands on the intended window.
        craft.Location = new Point(0, 0);
        Scene.InventoryDialog.Location = new Point(700, 420);
        Click(craft.Controls.OfType<MirLabel>().Single(x => x.Text == "Weapons"));
        Click(craft.ProductGrid[0]);

        // Cell 3 holds the pickaxe from slot 9, which is placed in the first ring slot as the
        // tool.
        Click(Scene.InventoryDialog.Grid[3]);
        Click(craft.RingGrid[0]);
        Scene.ProcessPacket(new S.CraftStarted { CraftId = 5, DurationSeconds = 60, ItemIndex = 9 });
        // `Enabled` is read after a draw pass; with only the tool placed, the button stays
        // disabled.
        craft.Draw();
        Assert.False(craft.CraftButton.Enabled);

        Click(Scene.InventoryDialog.Grid[2]);
        Click(craft.RingGrid[1]);
        craft.Draw();
        Assert.True(craft.CraftButton.Enabled);
        Click(craft.CraftButton);
        var packet = _client.Receive<ClientPackets.CraftItem>();
        Assert.Equal((700ul, 1), (packet.UniqueID, packet.ItemIndex));
        // The slots follow ring order: the pickaxe from bag slot 9, then the ore from bag slot 8
        // taken from cell 2.
        Assert.Equal(new[] { 9, 8 }, packet.Slots);
        Scene.ProcessPacket(new S.CraftComplete { CraftId = 5 });

        // A recipe of more parts than ring slots: auto-fill fills the eight slots, the ninth part has none.
        Scene.ProcessPacket(new S.UserInventory { Inventory = Enumerable.Range(0, 46).Select(i => new UserItem { UniqueID = 800 + (ulong)i, ItemIndex = 3, Count = 5 }).ToArray(), CraftBag = new UserItem[16], MaxBagWeight = 500 });
        Scene.ProcessPacket(new S.RecipeInfo { Info = new ClientRecipeInfo { Item = new UserItem { UniqueID = 700, ItemIndex = 1, Count = 1 }, Ingredients = Enumerable.Repeat(new UserItem { ItemIndex = 3, Count = 1 }, 9).ToList(), Category = "Weapons" } });
        Click(craft.ProductGrid[0]);
        Click(craft.AutoFillButton);
        Assert.All(craft.RingGrid, cell => Assert.NotNull(cell.Item));
    }

    [Fact]
    public void WardrobeEquipsAnUnlockedAppearance()
    {
        Scene.ProcessPacket(new S.WardrobeUnlocks { Unlocks = new List<int> { 6 }, Equipped = new List<int> { -1, -1, -1 } });
        Scene.WardrobeDialog.Show();
        Click(Scene.WardrobeDialog.Controls.OfType<MirImageControl>().Single(x => x.Visible && x.Tag == 6));
        ClickYes();
        var equip = _client.Receive<ClientPackets.EquipWardrobe>();
        Assert.Equal((WardrobeCategory.Armour, 6), (equip.Slot, equip.ItemIndex));

        // Appearances beyond the window's 119 slots are left out.
        for (int i = 0; i < 120; i++)
            Scene.ProcessPacket(new S.NewItemInfo { Info = new ItemInfo { Index = 1000 + i, Name = "Robe", Type = ItemType.Armour, Wardrobe = true } });
        // The extra items are removed in `finally` so the shared item list does not carry them
        // into other tests.
        try { Scene.WardrobeDialog.RefreshItems(); }
        finally { GameScene.ItemInfoList.RemoveAll(x => x.Index >= 1000); }
        // Of the 119 slots, one holds the robe of index 6, so only 118 of the 120 new appearances
        // are shown.
        Assert.Equal(118, Scene.WardrobeDialog.Controls.Count(x => x.Visible && x.Tag >= 1000));
    }

    [Fact]
    public void CodexAsksForACategoryAndDepositsADroppedItem()
    {
        Scene.CodexDialog.Show();
        // The hide option toggles on and off while no category has come.
        MirButton hide = Scene.CodexDialog.Controls.OfType<MirButton>().First(x => x.Index == 1346);
        Click(hide);
        Click(hide);
        // The arrival of the category list makes the dialog request that category's entries.
        Scene.ProcessPacket(new S.CodexCategories { Categories = new List<string> { "Weapons" } });
        Assert.Equal("Weapons", _client.Receive<ClientPackets.RequestCodexInfos>().Category);
        var info = new CodexInfo { Index = 3, Name = "Blades" };
        info.Requirements.Add(new CodexRequirement { Item = new ItemInfo { Index = 1 } });
        Scene.ProcessPacket(new S.CodexInfos { Category = "Weapons", Infos = new List<CodexInfo> { info } });
        Scene.CodexDialog.Draw();

        // Moved clear of the codex so the clicks reach the right window.
        Scene.InventoryDialog.Location = new Point(830, 420);
        Scene.InventoryDialog.Show();
        Click(Scene.InventoryDialog.Grid[2]);
        Click(Scene.CodexDialog.Controls.OfType<CodexEntry>().First().RequiredItemCells[0]);
        var deposit = _client.Receive<ClientPackets.DepositCodexItem>();
        // `From` is 8, the bag slot shown in grid cell 2.
        Assert.Equal((3, 8), (deposit.CodexIndex, deposit.From));
    }
}
