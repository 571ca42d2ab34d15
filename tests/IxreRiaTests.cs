using System;
using System.Linq;
using System.Text;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using IxreRia.MivoVex;
using IxreRia.Utils;
using Xunit;

namespace RenmeRia.Tests
{
    public class IxreRiaTests
    {
        static ActionListCollection Macro()
        {
            var press = new ActionList
            {
                new KeyboardAction(7, 0xE0, true, "LeftControl", false),
                new KeyboardAction(7, 0x04, true, "a", true),
                new DelayAction(30),
                new MouseMoveAction(12.5, -3),
                new SpecialAction(2, 5, 6, false),
                new ExternalAction("notepad.exe", false),
                new ActionChangeLayer(2, 0x0C, 0x30),
                new SetLedAction(true, 3),
                new RepeatAction()
            };
            var release = new ActionList
            {
                new KeyboardAction(7, 0x04, false, "a", false),
                new KeyboardAction(7, 0xE0, false, "LeftControl", false)
            };
            var macro = new ActionListCollection();
            macro.Add(ActionListCollection.ActionListType.KeyPress, press);
            macro.Add(ActionListCollection.ActionListType.KeyRelease, release);
            return macro;
        }

        [Fact]
        public void MacroOfEveryStepKindIsStoredAndRestoredEqual()
        {
            var macro = Macro();

            var restored = ActionListCollection.Deserialize(ActionListCollection.Serialize(macro));

            Assert.True(ActionListCollection.AreEqual(macro, restored));
            Assert.Equal(macro.press.Select(a => a.GetType()), restored.press.Select(a => a.GetType()));
            Assert.Equal(macro.press.Select(a => a.MyType), restored.press.Select(a => a.MyType));
            Assert.True(restored.release.IsEqual(macro.release));
            Assert.True(ActionAbstract.AreEqual(macro.press[1], restored.press[1]));
        }

        [Fact]
        public void StoredMacroKeepsTheEditorItWasMadeIn()
        {
            var macro = Macro();
            macro.SetEditorIndex(3);

            var restored = ActionListCollection.Deserialize(ActionListCollection.Serialize(macro));

            Assert.Equal(3, restored.GetEditorIndex());
            Assert.Equal(3, restored.release.LastEditorIndex);
        }

        [Fact]
        public void MergedMacrosPressInOrderAndReleaseInReverse()
        {
            var up = new ActionListCollection();
            up.press = new ActionList { new KeyboardAction(7, 0x52, true, "Up", false) };
            up.release = new ActionList { new KeyboardAction(7, 0x52, false, "Up", false) };
            var right = new ActionListCollection();
            right.press = new ActionList { new KeyboardAction(7, 0x4F, true, "Right", false) };
            right.release = new ActionList { new KeyboardAction(7, 0x4F, false, "Right", false) };

            var diagonal = ActionListCollection.Merge(up, right);

            Assert.Equal(new uint[] { 0x52, 0x4F }, diagonal.press.Cast<KeyboardAction>().Select(k => k.HidId));
            Assert.Equal(new uint[] { 0x4F, 0x52 }, diagonal.release.Cast<KeyboardAction>().Select(k => k.HidId));
            Assert.True(ActionListCollection.CheckAllKeysReleased(diagonal.press, diagonal.release));
        }

        [Fact]
        public void KeyInsertedWithItsPairIsPressedJustBeforeItIsReleasedAndCannotMovePastIt()
        {
            var list = new ActionList { new DelayAction(10), new DelayAction(20) };

            list.InsertAction(new KeyboardAction(7, 0x04, false, "a", false), 0, true);
            list.InsertAction(new KeyboardAction(7, 0x05, false, "b", false), 3, true);
            list.InsertAction(new KeyboardAction(7, 0x06, false, "c", false), 99, true);

            Assert.Equal(new[] { "+a", "-a", "delay", "+b", "-b", "delay", "+c", "-c" },
                list.Select(a => a is KeyboardAction ? (((KeyboardAction)a).PressKey ? "+" : "-") + ((KeyboardAction)a).GenericName : "delay"));
            Assert.Equal(new System.Drawing.Point(0, 0), list.AllowedActionPositions(0));
            Assert.False(list.MoveActionToPosition(3, 4));
        }

        [Fact]
        public void CoverRomTranslatesKeysBothWays()
        {
            var rom = new byte[300];
            rom[4] = 0x1D;
            rom[5] = 0x1D;
            rom[9] = 0x2A;
            rom[299] = 0x33;

            var converter = SSBoardHIDConverter.Split(rom);

            Assert.Equal(0x1Du, converter.TranslateSSBoardToCover(5));
            Assert.Equal(4u, converter.TranslateCoverToSSboardM(0x1D));
            Assert.Equal(9u, converter.TranslateCoverToSSboardM(0x2A));
            Assert.Equal(0u, converter.TranslateSSBoardToCover(6));
            Assert.Equal(0u, converter.TranslateCoverToSSboardM(0x33));
        }

        [Fact]
        public void ExportedDataDecryptsBackAndNeverRepeatsItsCipherText()
        {
            var crypto = new Crypto();
            var data = Encoding.UTF8.GetBytes("<EXPORT><MasterProfiles /></EXPORT>");

            var first = crypto.Encrypt_Aes(data);
            var second = new Crypto().Encrypt_Aes(data);

            Assert.Equal(data, new Crypto().Decrypt_Aes(first));
            Assert.Equal(data, crypto.Decrypt_Aes(second));
            Assert.NotEqual(first, second);
        }
    }
}
