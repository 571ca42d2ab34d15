using System;

namespace IxreRia.Devices
{
    /// <summary>
    /// Ids of the hotspots of the FREE gamepad in DeviceHotspots. Presets and the automatic
    /// joystick corners find the mappings of these controls by them, so the database rows of the
    /// device must carry the same ids.
    /// </summary>
    public static class FreeConstants
    {
        public static readonly Guid HS_LeftTrigger = new Guid("f7cdce71-5cbb-4c02-967e-25ed631dd131");
        public static readonly Guid HS_RightTrigger = new Guid("949c909f-6f76-4050-a71a-9dac75c8be9a");

        public static readonly Guid HS_ButtonA = new Guid("179a3f5d-ea76-44cb-a882-94044dcc2ad9");
        public static readonly Guid HS_ButtonB = new Guid("be1c723a-6e9d-490c-b7fc-29845104c6ec");
        public static readonly Guid HS_Button1 = new Guid("f8522605-102d-4dc6-9729-2d467cb3a0af");
        public static readonly Guid HS_Button2 = new Guid("d459022a-d0b4-4804-9615-068be161c8b5");
        public static readonly Guid HS_Button3 = new Guid("8c2c38f6-b714-4fc2-8740-6ccc995ebf57");
        public static readonly Guid HS_Button4 = new Guid("1478a40c-7ad9-43d4-82fc-c5f1032a1e53");

        public static readonly Guid HS_DPad_Up = new Guid("a1f9a568-d530-4ccd-8832-3d5703e6fe97");
        public static readonly Guid HS_DPad_Right = new Guid("c882c505-89a8-471e-ac35-fc82156cf0ba");
        public static readonly Guid HS_DPad_Down = new Guid("9e47e4e1-f4e4-4106-a214-2a907ada3d99");
        public static readonly Guid HS_DPad_Left = new Guid("c2d40cec-25ba-4dbe-8490-e8410d79f33b");

        public static readonly Guid HS_LJ_Up = new Guid("42cf26a2-f00b-4aeb-96b3-d1a2c8458cf0");
        public static readonly Guid HS_LJ_Right = new Guid("4d6845e5-dbc0-4c2e-9899-3cb042d28f05");
        public static readonly Guid HS_LJ_Down = new Guid("8319e353-1a36-4cb4-8dba-48f4263938d7");
        public static readonly Guid HS_LJ_Left = new Guid("f3671966-8d1d-4929-9727-362fa40b9018");
        public static readonly Guid HS_LJ_UpperLeft = new Guid("1faa957c-4d4e-4ac4-982c-10a5976de669");
        public static readonly Guid HS_LJ_UpperRight = new Guid("53d49c4f-3bc7-4bea-8759-9a016acd5da5");
        public static readonly Guid HS_LJ_LowerLeft = new Guid("4c10f66c-4f47-462c-9156-e94bf7e57827");
        public static readonly Guid HS_LJ_LowerRight = new Guid("fdd7cce7-733e-410c-9f0b-064961b2a5e0");

        public static readonly Guid HS_RJ_Up = new Guid("299460c0-7cf1-494d-8db8-d2311172757a");
        public static readonly Guid HS_RJ_Right = new Guid("c64d0c0b-7f71-4d8f-b8cf-9a25441561cc");
        public static readonly Guid HS_RJ_Down = new Guid("edf711b2-e7b7-499d-b0db-d4a004a1e6b3");
        public static readonly Guid HS_RJ_Left = new Guid("6216348d-b61f-402d-8b82-c9e90ca0cfda");
        public static readonly Guid HS_RJ_UpperLeft = new Guid("fff71880-cea7-4782-bb5d-462a07da72b2");
        public static readonly Guid HS_RJ_UpperRight = new Guid("0ef8ccb1-4ac8-4041-b3a9-2a1ba20a4e60");
        public static readonly Guid HS_RJ_LowerLeft = new Guid("2d1dcd3b-f170-4e2d-a1e6-fc53544a5694");
        public static readonly Guid HS_RJ_LowerRight = new Guid("3ab4cf2b-5cb2-4d78-a516-decb692173d9");
    }
}
