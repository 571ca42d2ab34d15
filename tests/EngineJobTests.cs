using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationsManager;
using DriverCommunication;
using DriverCommunication.ActionMemmory;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using IxreRia.CommunicationsManager;
using IxreRia.CommunicationsManager.ExtendedTrigger;
using IxreRia.MivoVex;
using Xunit;
using Comms = IxreRia.CommunicationsManager.CommunicationsManager;

namespace RenmeRia.Tests
{
    /// <summary>
    /// Engine jobs that reach the driver: macro steps, macro export and import, board macros and
    /// on-board mouse profiles.
    /// </summary>
    public class EngineJobTests
    {
        private static Comms comms;

        /// <summary>
        /// The engine allows one CommunicationsManager per process; it is connected to the driver.
        /// </summary>
        private static Comms Engine
        {
            get
            {
                if (comms == null)
                {
                    comms = new Comms();
                    Assert.True(comms.ConnectToBusDriver());
                }
                return comms;
            }
        }

        private static BusDriverWrapper Driver
        {
            get { return BusDriverWrapper.BusDriverInstance; }
        }

        private static List<string> StepsOf(System.Action run)
        {
            int before = Driver.ExecutedSteps.Count;
            run();
            return Driver.ExecutedSteps.Skip(before).ToList();
        }

        public static IEnumerable<object[]> EachActionType()
        {
            yield return new object[] { new KeyboardAction(7, 0x04, true, "a", true) };
            yield return new object[] { new DelayAction(30) };
            yield return new object[] { new MouseMoveAction(12.5, -3) };
            yield return new object[] { new SpecialAction(2, 5, 6, true) };
            yield return new object[] { new ExternalAction("notepad.exe", false) { Id = 4 } };
            yield return new object[] { new RepeatAction() };
            yield return new object[] { new ActionChangeLayer(2, 0x0C, 0x30) };
            yield return new object[] { new SetLedAction(true, 3) };
            yield return new object[] { new ClipboardAction(new ActionList { new KeyboardAction(7, 0xE0, true, "LeftControl", false) },
                new ActionList { new DelayAction(5) }, "some text", 250, false) { Id = 6 } };
        }

        private static void AssertComesBack(ActionAbstract sent, ActionList back)
        {
            Assert.Single(back);
            Assert.IsType(sent.GetType(), back[0]);
            var clip = sent as ClipboardAction;
            if (clip == null)
            {
                Assert.True(new ActionList { sent }.IsEqual(back));
                return;
            }
            // ClipboardAction compares its key lists by reference, so its parts are compared here.
            var clipBack = (ClipboardAction)back[0];
            Assert.Equal(ActionType.ActionClipboard, clipBack.MyType);
            Assert.Equal(clip.Command, clipBack.Command);
            Assert.Equal(clip.Delay, clipBack.Delay);
            Assert.Equal(clip.Id, clipBack.Id);
            Assert.True(clip.StartKey.IsEqual(clipBack.StartKey));
            Assert.True(clip.EndKey.IsEqual(clipBack.EndKey));
        }

        [Theory]
        [MemberData(nameof(EachActionType))]
        public void EachActionTypeComesBackFromXmlExport(ActionAbstract action)
        {
            var parser = new ActionListParser();

            var back = parser.DataFromXML(parser.XMLFromData(new ActionList { action }));

            AssertComesBack(action, back);
        }

        [Theory]
        [MemberData(nameof(EachActionType))]
        public void EachActionTypeComesBackFromJsonExport(ActionAbstract action)
        {
            var back = ActionListParser.DataFromJSON(ActionListParser.JSONFromData(new ActionList { action }));

            AssertComesBack(action, back);
        }

        [Fact]
        public void MacroWithSetLedStepsRunsOnTheDriverInOrder()
        {
            var macro = new ActionList
            {
                new DelayAction(50),
                new SetLedAction(true, 3),
                new MouseMoveAction(4, -2),
                new SetLedAction(false, 3)
            };

            var steps = StepsOf(() => Engine.ExecuteActionList(macro));

            Assert.Equal(new[] { "Delay 50", "Led 3:True", "MouseMove 1:4", "MouseMove 2:-2", "Led 3:False" }, steps);
        }

        [Fact]
        public void ExternalAndClipboardStepsComeBackFromTheDriverWithTheirIds()
        {
            Comms engine = Engine;
            var listener = new ExecutionEngineManagedWrapper();
            var raised = new List<int>();
            listener.OnExternalAction += (sender, e) => raised.Add(e.Action);
            var macro = new ActionList
            {
                new ExternalAction("notepad.exe", false) { Id = 11 },
                new ClipboardAction(new ActionList(), new ActionList(), "text", 100, false) { Id = 12 }
            };

            var steps = StepsOf(() => engine.ExecuteActionList(macro));

            Assert.Equal(new[] { "Event 11", "Event 12" }, steps);
            Assert.Equal(new[] { 11, 12 }, raised);
        }

        [Fact]
        public void BoardMacroIsWrittenWithPressAndReleaseAsTheyStand()
        {
            Comms engine = Engine;
            uint handle = Driver.AddDevice(@"USB\VID_1038&PID_1100");
            try
            {
                var macro = new ActionListCollection();
                macro.Add(ActionListCollection.ActionListType.KeyTrigger, new ActionList
                {
                    new KeyboardAction(7, 0x04, true, "a", false),
                    new DelayAction(20000),
                    new KeyboardAction(7, 0x04, false, "a", false)
                });
                var key = new SSShiftFunctionKeyIDWithGuid(2, 1, Guid.NewGuid());

                engine.WriteDeviceMacros(new Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> { { key, macro } }, "VID_1038&PID_1100");

                List<FunctionKeyAction> onBoard = Driver.ReadFunctionKey(new SSShiftDeviceFunctionKeyID(2, 1, handle)).Macro;
                Assert.Equal(3, onBoard.Count);
                Assert.True(((Key)onBoard[0]).IsPress);
                Assert.Equal(4, ((Key)onBoard[0]).KeyNr);
                // A board delay holds at most 16383 ms.
                Assert.Equal(16383, ((Delay)onBoard[1]).Lenght);
                Assert.False(((Key)onBoard[2]).IsPress);
            }
            finally
            {
                Driver.RemoveDevice(handle);
            }
        }

        [Fact]
        public void KeyRecordedOnTheBoardIsKeptAsItsTranslation()
        {
            var recorder = new ExecutionEngineManagedWrapper();
            Assert.True(recorder.ConnectToDriver());
            uint board = Driver.AddDevice(@"USB\VID_1038&PID_1100");
            uint oldBoard = Driver.AddDevice(@"USB\VID_1038&PID_1000");
            try
            {
                // The board's hotkeys 144-155 raise the events 1001-1012; 155 is the record key.
                uint lastEvent = 1000;
                recorder.WriteLayerSwithingMappings(new DeviceCoverID("VID_1038&PID_1100"), ref lastEvent, new List<Mapping>());
                List<FunctionKeyAction> recorded = null;
                recorder.OnRecordStateChangeAction += (sender, e) => recorded = e.Recorded;
                System.Action<uint> press = id => Engine.ExecuteActionList(new ActionList { new ExternalAction("", false) { Id = id } });

                press(lastEvent);
                press(1001);
                // The older board sends its Mute key as keyboard key 120.
                Driver.RaiseMesureKey(oldBoard, 7, 120, true, 0);
                press(lastEvent);

                Assert.Equal(234, ((Key)recorded.Single()).KeyNr);
            }
            finally
            {
                Driver.RemoveDevice(board);
                Driver.RemoveDevice(oldBoard);
            }
        }

        [Fact]
        public void MouseProfileIsStoredOneSlotLowerWithTheButtonSendingItsKey()
        {
            var mapping = new ProfileMapping { HID = new[] { 2 }, Page = 9 };
            mapping.Action.ActionLists.press = new ActionList { new KeyboardAction(7, 0x04, true, "a", false) };
            mapping.Action.ActionLists.release = new ActionList { new KeyboardAction(7, 0x04, false, "a", false) };

            Engine.MLGSaveProfile(3, new DataFeeed("VID_1038&PID_136B", new List<CustomTrigger>(), new List<Mapping> { mapping }, null));

            List<BusDriverWrapper.X2MacroButtonMapping> stored = Driver.MLGLoadMappings(2);
            Assert.Equal(7, stored.Count);
            BusDriverWrapper.X2MacroButtonMapping button2 = stored.Single(m => m.ButtonIndex == 1);
            BusDriverWrapper.X2MacroEvent press = button2.MacroPress.Events.Single();
            Assert.Equal(1u, press.EventType);
            Assert.Equal(4u, press.Action);
            Assert.Equal(0u, press.Make);
            Assert.Equal(1u, button2.MacroRelease.Events.Single().Make);
            Assert.All(stored.Where(m => m.ButtonIndex != 1), m => Assert.Null(m.MacroPress));
        }
    }
}
