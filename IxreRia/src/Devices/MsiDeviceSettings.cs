/*
 * Stores lighting settings as a serializable map from layer number to a layer record, where each
 * layer pairs a color mode with three zone colors, two dual-mode colors and one gaming color. The
 * parameterless constructor seeds four layers, keys 0 to 3, one per color mode, while the second
 * constructor takes a region byte and a layer map built by the caller. Three static tables hold
 * outlines as lists of WPF points, keyed by zone number, for a small three-zone layout, a small
 * two-zone layout and a large three-zone layout. Being static, these tables are shared by every
 * instance and are never written out with one. The layer class also has a helper that raises very
 * dark colors to a minimum brightness.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;

namespace IxreRia.Devices
{
    /// <summary>
    /// Marked [Serializable] so formatter-based serialization writes the instance fields, which
    /// include the compiler-made backing field of Layers but not Region.
    /// </summary>
    [Serializable]
    public class MSIGT70Settings
    {
        /// <summary>
        /// Left out of serialization, so after a round trip through a formatter that honors
        /// [NonSerialized] this is 0 until set again; the parameterless constructor never sets it
        /// either, so it also starts at 0 there.
        /// </summary>
        [NonSerialized]
        public byte Region;

        /// <summary>
        /// The defaults use keys 0 to 3, but the type allows any uint key, and the public setter
        /// can swap in a whole different map, including null.
        /// </summary>
        public Dictionary<uint, MSIGT70Layer> Layers { get; set; }

        /// <summary>
        /// A fresh map and fresh layer objects are built on each call, so two instances made this
        /// way never share a default layer.
        /// </summary>
        public MSIGT70Settings() {
            // The four defaults use the modes Normal, Breathing, Wave and DualColor in key order,
            // and their zone colors differ per layer. The dual-mode colors (red, green) and the
            // gaming color (blue) are the same in all four. The three-argument FromArgb gives
            // opaque colors, so (255, 0, 0) is red with alpha 255.
            Layers = new Dictionary<uint, MSIGT70Layer>{
                { 0, new MSIGT70Layer {ColorMode = MSIGT70ColorModeEnum.MsiLedNormal, Z1Color = Color.FromArgb(255, 0, 0), Z2Color = Color.FromArgb(255, 0, 255), Z3Color = Color.FromArgb(0, 255, 255), DualModeColor1 = Color.FromArgb(255, 0, 0), DualModeColor2 = Color.FromArgb(0, 255, 0), GamingColor = Color.FromArgb(0, 0, 255)} },
                { 1, new MSIGT70Layer {ColorMode = MSIGT70ColorModeEnum.MsiLedBreathing, Z1Color = Color.FromArgb(26, 139, 171), Z2Color = Color.FromArgb(26, 139, 171), Z3Color = Color.FromArgb(26, 139, 171), DualModeColor1 = Color.FromArgb(255, 0, 0), DualModeColor2 = Color.FromArgb(0, 255, 0), GamingColor = Color.FromArgb(0, 0, 255)} },
                { 2, new MSIGT70Layer {ColorMode = MSIGT70ColorModeEnum.MsiLedWave, Z1Color = Color.FromArgb(239, 250, 96), Z2Color = Color.FromArgb(239, 250, 96), Z3Color = Color.FromArgb(14, 241, 14), DualModeColor1 = Color.FromArgb(255, 0, 0), DualModeColor2 = Color.FromArgb(0, 255, 0), GamingColor = Color.FromArgb(0, 0, 255)} },
                { 3, new MSIGT70Layer {ColorMode = MSIGT70ColorModeEnum.MsiLedDualColor, Z1Color = Color.FromArgb(255, 248, 0), Z2Color = Color.FromArgb(244, 11, 11), Z3Color = Color.FromArgb(137, 44, 211), DualModeColor1 = Color.FromArgb(255, 0, 0), DualModeColor2 = Color.FromArgb(0, 255, 0), GamingColor = Color.FromArgb(0, 0, 255)} }
            };
        }

        /// <summary>
        /// Used when both parts are already known, for example when rebuilding settings whose
        /// Region was not saved.
        /// </summary>
        public MSIGT70Settings(byte region, Dictionary<uint, MSIGT70Layer> layers)
        {
            // This is the only place in the class that gives Region a value other than 0.
            Region = region;
            // Stores the given map itself, not a copy, so later edits made through either
            // reference show up in both; a null map is stored as is.
            Layers = layers;
        }

        /// <summary>
        /// Static, so the table belongs to the type and is built once; any change to one of its
        /// lists is seen by every caller. Each outline has eight points around a near-rectangle,
        /// with one-pixel steps at the corners. Zone 0 spans x 22 to 109, zone 1 spans x 117 to 220
        /// and zone 2 spans x 229 to 321, all over y 21 to 120, which leaves gaps of eight or nine
        /// pixels between zones. The last point differs from the first by one pixel, e.g. (22,21)
        /// against (22,22), so closing a shape means joining the last point back to the first.
        /// </summary>
        [NonSerialized]
        public static Dictionary<int, List<Point>> SmallZones = new Dictionary<int, List<Point>>
        {
            { 0, new List<Point> {
                new Point(22,22),new Point(22,120),new Point(23,120),new Point(109,120),new Point(109,119),new Point(109,21),new Point(108,21),new Point(22,21),
            }},
            { 1, new List<Point> {
                new Point(117,22),new Point(117,120),new Point(118,120),new Point(220,120),new Point(220,119),new Point(220,21),new Point(219,21),new Point(117,21),
            }},
            { 2, new List<Point>{
                new Point(229,22),new Point(229,120),new Point(230,120),new Point(321,120),new Point(321,119),new Point(321,21),new Point(320,21),new Point(229,21),
            }}
        };

        /// <summary>
        /// Two outlines over y 32 to 110: zone 0 spans x 22 to 163 and zone 1 spans x 166 to 321.
        /// Together they cover the same width as the three small zones (22 to 321), split into two
        /// parts. Unlike the small zones, each list here ends by repeating its first point.
        /// </summary>
        [NonSerialized]
        public static Dictionary<int, List<Point>> SmallDualZones = new Dictionary<int, List<Point>>
        {
            { 0, new List<Point> {
                new Point(22,32),new Point(22,110),new Point(23,110),new Point(163,110),new Point(163,109),new Point(163,32),new Point(153,32),new Point(22,32),
            }},
            { 1, new List<Point>{
                new Point(166,32),new Point(166,110),new Point(230,110),new Point(321,110),new Point(321,109),new Point(321,32),new Point(320,32),new Point(166,32),
            }}
        };

        /// <summary>
        /// Three irregular outlines traced point by point with many one-pixel steps. Zone 0 stays
        /// within x 165 to 634, zone 1 within x 553 to 1102 and zone 2 within x 1004 to 1475, all
        /// within y 191 to 585. The bounding ranges of neighboring zones overlap in x, so only the
        /// full outline can decide which zone a point lies in, not its x value alone.
        /// </summary>
        [NonSerialized]
        public static Dictionary<int, List<Point>> LargeZones = new Dictionary<int, List<Point>>
        {
            { 0, new List<Point> {
                new Point(165,229),new Point(165,245),new Point(166,246),new Point(166,311),new Point(167,312),new Point(167,314),new Point(166,315),
                new Point(166,369),new Point(167,370),new Point(167,385),new Point(166,386),new Point(166,451),new Point(167,452),new Point(167,454),
                new Point(168,455),new Point(166,457),new Point(166,458),new Point(166,511),new Point(165,512),new Point(165,523),new Point(166,524),
                new Point(166,582),new Point(167,583),new Point(266,583),new Point(267,582),new Point(268,582),new Point(269,583),new Point(345,583),
                new Point(346,582),new Point(347,583),new Point(348,583),new Point(416,583),new Point(417,584),new Point(419,584),new Point(420,585),
                new Point(432,585),new Point(433,584),new Point(434,584),new Point(435,583),new Point(597,583),new Point(597,582),new Point(597,576),
                new Point(596,575),new Point(596,563),new Point(597,562),new Point(597,549),new Point(596,548),new Point(596,529),new Point(597,528),
                new Point(597,527),new Point(598,526),new Point(598,514),new Point(597,513),new Point(598,512),new Point(599,512),new Point(599,511),
                new Point(600,510),new Point(600,458),new Point(599,457),new Point(599,456),new Point(598,455),new Point(597,454),new Point(597,453),
                new Point(597,443),new Point(598,442),new Point(632,442),new Point(633,441),new Point(634,440),new Point(634,439),new Point(634,385),
                new Point(633,385),new Point(632,384),new Point(631,384),new Point(617,384),new Point(616,383),new Point(616,374),new Point(615,373),
                new Point(615,371),new Point(614,370),new Point(615,369),new Point(615,368),new Point(615,316),new Point(614,315),new Point(614,314),
                new Point(613,314),new Point(612,313),new Point(611,313),new Point(587,313),new Point(586,312),new Point(586,304),new Point(585,303),
                new Point(585,301),new Point(584,300),new Point(584,298),new Point(585,297),new Point(585,245),new Point(584,244),new Point(583,243),
                new Point(582,243),new Point(543,243),new Point(542,242),new Point(542,231),new Point(541,230),new Point(541,228),new Point(540,227),
                new Point(541,226),new Point(541,225),new Point(541,196),new Point(540,195),new Point(538,193),new Point(537,193),new Point(491,193),
                new Point(490,194),new Point(489,194),new Point(488,193),new Point(478,193),new Point(477,194),new Point(474,194),new Point(473,193),
                new Point(427,193),new Point(426,194),new Point(425,194),new Point(424,193),new Point(414,193),new Point(413,194),new Point(410,194),
                new Point(409,193),new Point(361,193),new Point(360,192),new Point(350,192),new Point(349,193),new Point(347,193),new Point(346,194),
                new Point(345,194),new Point(344,193),new Point(298,193),new Point(297,192),new Point(295,192),new Point(294,191),new Point(284,191),
                new Point(283,192),new Point(281,192),new Point(280,193),new Point(231,193),new Point(230,192),new Point(220,192),new Point(219,193),
                new Point(217,193),new Point(216,194),new Point(215,193),new Point(214,193),new Point(169,193),new Point(168,194),new Point(167,194),
                new Point(166,195),new Point(166,227),new Point(165,228)
            }},
            { 1, new List<Point>{
                new Point(553,196),new Point(553,228),new Point(554,229),new Point(593,229),new Point(594,230),new Point(594,234),new Point(595,235),
                new Point(595,238),new Point(596,239),new Point(596,240),new Point(597,241),new Point(597,242),new Point(598,243),new Point(597,244),
                new Point(597,245),
				new Point(597,298),new Point(598,299),new Point(599,300),new Point(600,300),new Point(628,300),new Point(629,301),new Point(629,302),new Point(628,303),new Point(628,314),new Point(627,315),new Point(627,369),new Point(628,370),new Point(629,371),new Point(630,371),new Point(645,371),
                new Point(646,372),new Point(646,387),new Point(647,388),new Point(647,440),new Point(648,441),new Point(648,443),new Point(647,444),new Point(647,454),new Point(646,455),new Point(614,455),new Point(613,456),new Point(612,457),new Point(612,458),new Point(612,511),new Point(613,512),
                new Point(613,520),new Point(614,521),new Point(614,524),new Point(615,525),new Point(615,526),new Point(616,527),new Point(616,528),new Point(617,529),new Point(617,530),new Point(618,531),new Point(618,534),new Point(617,535),new Point(617,547),new Point(618,548),new Point(618,563),new Point(617,564),new Point(617,574),new Point(618,575),new Point(618,583),new Point(619,583),new Point(844,583),new Point(845,584),new Point(860,584),new Point(861,583),new Point(980,583),new Point(981,584),new Point(994,584),new Point(995,583),
                new Point(1051,583),new Point(1052,582),new Point(1052,581),new Point(1053,580),new Point(1053,529),new Point(1052,528),new Point(1052,527),new Point(1051,526),new Point(1019,526),new Point(1018,525),new Point(1018,524),new Point(1019,523),new Point(1019,514),new Point(1018,513),new Point(1018,511),new Point(1017,510),new Point(1017,457),new Point(1016,456),new Point(1016,453),new Point(1017,452),new Point(1017,443),new Point(1018,442),new Point(1049,442),new Point(1050,441),new Point(1051,441),new Point(1051,440),new Point(1052,439),new Point(1052,438),new Point(1052,386),new Point(1051,385),new Point(1051,375),new Point(1050,374),new Point(1050,372),new Point(1051,371),
				new Point(1099,371),new Point(1100,370),new Point(1101,370),new Point(1101,369),new Point(1102,368),new Point(1102,367),new Point(1102,316),new Point(1101,315),new Point(1101,314),new Point(1100,314),new Point(1099,313),new Point(1098,313),new Point(1074,313),new Point(1073,312),new Point(1072,311),new Point(1072,310),new Point(1071,309),new Point(1071,308),new Point(1071,244),new Point(1070,243),new Point(1015,243),new Point(1014,244),new Point(1010,244),new Point(1009,243),new Point(1004,243),new Point(1003,244),new Point(1002,244),new Point(1001,243),new Point(997,243),new Point(996,242),new Point(995,242),new Point(994,241),new Point(994,231),new Point(993,230),new Point(993,228),new Point(992,227),new Point(992,196),new Point(991,195),new Point(991,194),new Point(990,194),new Point(989,193),new Point(988,193),new Point(942,193),new Point(941,194),new Point(937,194),new Point(936,193),new Point(931,193),new Point(930,194),new Point(925,194),new Point(924,193),new Point(874,193),new Point(873,192),new Point(868,192),new Point(867,193),new Point(863,193),new Point(862,194),new Point(861,194),new Point(860,193),new Point(813,193),new Point(812,194),new Point(808,194),new Point(807,193),new Point(802,193),new Point(801,194),new Point(797,194),new Point(796,193),new Point(749,193),new Point(748,194),new Point(745,194),new Point(744,193),new Point(739,193),new Point(738,194),new Point(732,194),new Point(731,193),new Point(684,193),new Point(683,194),new Point(679,194),new Point(678,193),new Point(673,193),new Point(672,194),new Point(668,194),new Point(667,193),
                new Point(620,193),new Point(619,194),new Point(618,194),new Point(617,193),new Point(612,193),new Point(611,194),new Point(607,194),new Point(606,195),new Point(605,195),new Point(604,194),new Point(603,194),new Point(602,193),new Point(556,193),new Point(555,194),new Point(554,194),new Point(553,195)
            }},
            { 2, new List<Point>{
                new Point(1004,196),new Point(1004,228),new Point(1005,228),new Point(1006,229),new Point(1007,229),new Point(1054,229),new Point(1055,228),new Point(1056,228),new Point(1057,229),new Point(1084,229),new Point(1085,230),new Point(1085,231),new Point(1084,232),new Point(1084,241),new Point(1085,242),new Point(1085,243),new Point(1084,244),new Point(1084,245),new Point(1083,246),new Point(1083,296),new Point(1084,297),new Point(1084,299),new Point(1085,299),new Point(1086,300),new Point(1087,300),new Point(1114,300),new Point(1115,301),new Point(1115,314),new Point(1114,315),new Point(1114,370),new Point(1113,371),new Point(1113,382),new Point(1114,383),new Point(1113,384),new Point(1112,384),new Point(1066,384),new Point(1065,385),new Point(1064,386),new Point(1064,387),new Point(1064,440),new Point(1065,441),new Point(1065,452),new Point(1066,453),new Point(1066,454),new Point(1065,455),new Point(1031,455),new Point(1030,456),new Point(1029,457),new Point(1029,458),new Point(1029,510),new Point(1030,511),new Point(1030,512),new Point(1031,512),new Point(1032,513),new Point(1033,513),new Point(1063,513),new Point(1064,514),new Point(1064,523),new Point(1065,524),new Point(1065,526),new Point(1066,527),new Point(1065,528),new Point(1065,529),new Point(1065,582),new Point(1066,583),
                new Point(1118,583),new Point(1119,582),new Point(1120,583),new Point(1121,583),new Point(1187,583),new Point(1188,584),new Point(1200,584),new Point(1201,583),new Point(1251,583),new Point(1252,584),new Point(1254,584),new Point(1255,585),new Point(1267,585),new Point(1268,584),new Point(1269,584),new Point(1270,583),new Point(1333,583),new Point(1334,584),new Point(1336,584),new Point(1337,585),new Point(1349,585),new Point(1350,584),new Point(1351,584),new Point(1352,583),new Point(1404,583),new Point(1405,584),new Point(1417,584),new Point(1418,583),new Point(1472,583),new Point(1473,582),new Point(1474,581),new Point(1474,580),new Point(1474,458),new Point(1473,457),new Point(1473,443),new Point(1472,442),new Point(1473,441),new Point(1473,440),new Point(1474,439),new Point(1474,438),new Point(1474,316),new Point(1473,315),new Point(1473,314),new Point(1472,313),new Point(1473,312),new Point(1473,311),new Point(1473,301),new Point(1472,300),new Point(1474,298),new Point(1474,297),new Point(1474,243),new Point(1475,242),new Point(1475,232),new Point(1474,231),new Point(1474,229),new Point(1473,228),new Point(1474,227),new Point(1474,226),new Point(1474,196),new Point(1473,195),new Point(1473,194),new Point(1472,194),new Point(1471,193),new Point(1470,193),new Point(1419,193),new Point(1418,194),new Point(1417,194),new Point(1416,193),new Point(1407,193),new Point(1406,194),new Point(1402,194),new Point(1401,193),new Point(1350,193),new Point(1349,194),new Point(1348,194),new Point(1347,195),new Point(1345,195),new Point(1344,194),new Point(1333,194),new Point(1332,193),new Point(1280,193),new Point(1279,194),new Point(1263,194),new Point(1262,193),new Point(1211,193),new Point(1210,194),new Point(1209,194),new Point(1208,195),new Point(1207,194),new Point(1206,194),new Point(1183,194),new Point(1182,193),new Point(1136,193),new Point(1135,194),new Point(1119,194),new Point(1118,193),new Point(1071,193),new Point(1070,194),new Point(1068,194),new Point(1067,193),new Point(1058,193),new Point(1057,194),new Point(1054,194),new Point(1053,193),new Point(1007,193),new Point(1006,194),new Point(1005,194),new Point(1004,195),
            }}
        };
    }

    /// <summary>
    /// Serialized with each settings object as a value in its Layers map; all six properties are
    /// auto-properties, so their backing fields are what a formatter writes.
    /// </summary>
    [Serializable]
    public class MSIGT70Layer
    {
        /// <summary>
        /// Each of the four default layers picks a different value here, so the key alone tells the
        /// modes apart in a fresh settings object.
        /// </summary>
        public MSIGT70ColorModeEnum ColorMode { get; set; }
        /// <summary>
        /// Z1Color, Z2Color and Z3Color give one color per zone; the default layer 1 sets all three
        /// to the same color, (26, 139, 171).
        /// </summary>
        public Color Z1Color { get; set; }
        public Color Z2Color { get; set; }
        public Color Z3Color { get; set; }
        /// <summary>
        /// DualModeColor1 and DualModeColor2 keep red and green in every default layer, whatever
        /// the mode of that layer.
        /// </summary>
        public Color DualModeColor1 { get; set; }
        public Color DualModeColor2 { get; set; }
        /// <summary>
        /// Blue in every default layer.
        /// </summary>
        public Color GamingColor { get; set; }

        /// <summary>
        /// Lifts a color whose three channels are all below 50 so that its brightest channel
        /// becomes exactly 50. The same amount is added to each channel, so the gaps between
        /// channels are kept, while any other color comes back unchanged.
        /// </summary>
        private Color calculateVisibleBlack(Color color)
        {
            // A color with any channel at 50 or more skips the lift, so (60, 0, 0) is returned as
            // is.
            if (color.R < 50 && color.G < 50 && color.B < 50)
            {
                // All channels are below 50 here, so m is at most 49 and d is between 1 and 50,
                // and the byte cast cannot wrap.
                byte m = Math.Max(color.R, Math.Max(color.G, color.B));
                byte d = (byte) (50 - m);

                // Example: (10, 20, 5) gives m = 20 and d = 30, so the result is (40, 50, 35),
                // while pure black (0, 0, 0) becomes (50, 50, 50). No channel goes above 50, well
                // inside FromArgb's range, and the result is opaque because the input's alpha is
                // not carried over.
                return Color.FromArgb(color.R + d, color.G + d, color.B + d);
            }

            // The input's alpha survives only on this path, since the color is returned without
            // change.
            return color;
        }
    }
}
