using System.Resources;
using System.Runtime.InteropServices;
using System.Text;

namespace baa
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class bgq
    {
        /// <summary>
        /// Shared UTF-8 byte block that every accessor slices. The slices sit end to end in
        /// accessor order: each offset is the previous offset plus the previous length. For
        /// example, A takes bytes 0..1 and a starts at 0 + 2 = 2. The last slice, dF, starts at
        /// 6365 and is 47 bytes long, so this array must hold at least 6412 bytes. It is not
        /// assigned in this class, so it has to be filled before any accessor runs. Otherwise
        /// GetString receives null and throws ArgumentNullException.
        /// </summary>
        internal static byte[] fej;
        /// <summary>
        /// Per-constant cache, indexed by the slot number each accessor passes to Decode. A null
        /// entry means "not decoded yet". The highest slot used is 374, so the array needs at least
        /// 375 entries. A shorter array makes the first read in the accessor throw
        /// IndexOutOfRangeException. Like fej, it is not assigned here and must exist before the
        /// first call. Each slot must belong to exactly one accessor. If two accessors shared a
        /// slot, whichever decoded first would fill it, and the other would then return the wrong
        /// text.
        /// </summary>
        internal static string[] fek;
        /// <summary>
        /// Decodes one byte slice and stores it in its cache slot. After that, the accessor's null
        /// check short-circuits and no further decoding happens. offset and length count bytes in
        /// fej, not characters. A multi-byte UTF-8 sequence therefore yields fewer chars than its
        /// length, so a 2-byte slice can decode to a single character. If offset + length runs past
        /// the end of fej, GetString throws ArgumentOutOfRangeException and nothing is cached, so
        /// the next call tries again and throws again.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Encoding.UTF8 replaces malformed byte sequences with U+FFFD instead of throwing. A
            // slice boundary that cuts through a multi-byte character therefore produces
            // replacement characters at the edges, not an error. This is why every offset and
            // length must fall on character boundaries in the block.
            string value = Encoding.UTF8.GetString(fej, offset, length);
            // The cache is written without locking. Two threads calling the same accessor for the
            // first time may both decode the slice and both store it. Each stores text decoded
            // from the same bytes, so callers see equal content, though possibly different string
            // instances. Callers should compare these constants with string equality, not by
            // reference.
            fek[index] = value;
            // The freshly decoded string is returned directly rather than re-read from fek. This
            // way the caller gets this call's result even if another thread has overwritten the
            // slot in between.
            return value;
        }
        /// <summary>
        /// Every accessor follows the same pattern: return the cached slot if it is non-null,
        /// otherwise decode the slice once. Adding a constant means appending a new slot and a
        /// slice starting where the previous last slice ends (currently 6412). Inserting a constant
        /// in the middle would shift every later offset, and all following accessors would need
        /// renumbering.
        /// </summary>
        public static string A(){return fek[0] ?? Decode(0, 0, 2);}
        /// <summary>
        /// The offset 2 here equals A's offset 0 plus A's length 2. The same sum links every
        /// neighbouring pair below, and it is the quickest check after editing any entry.
        /// </summary>
        public static string a(){return fek[1] ?? Decode(1, 2, 19);}
        public static string B(){return fek[2] ?? Decode(2, 21, 16);}
        public static string b(){return fek[3] ?? Decode(3, 37, 10);}
        public static string C(){return fek[4] ?? Decode(4, 47, 15);}
        public static string c(){return fek[5] ?? Decode(5, 62, 14);}
        public static string D(){return fek[6] ?? Decode(6, 76, 5);}
        public static string d(){return fek[7] ?? Decode(7, 81, 13);}
        public static string E(){return fek[8] ?? Decode(8, 94, 19);}
        public static string e(){return fek[9] ?? Decode(9, 113, 26);}
        public static string F(){return fek[10] ?? Decode(10, 139, 31);}
        public static string f(){return fek[11] ?? Decode(11, 170, 34);}
        public static string G(){return fek[12] ?? Decode(12, 204, 31);}
        public static string g(){return fek[13] ?? Decode(13, 235, 39);}
        public static string H(){return fek[14] ?? Decode(14, 274, 26);}
        public static string h(){return fek[15] ?? Decode(15, 300, 29);}
        public static string I(){return fek[16] ?? Decode(16, 329, 28);}
        public static string i(){return fek[17] ?? Decode(17, 357, 35);}
        public static string J(){return fek[18] ?? Decode(18, 392, 40);}
        public static string j(){return fek[19] ?? Decode(19, 432, 30);}
        public static string K(){return fek[20] ?? Decode(20, 462, 19);}
        public static string k(){return fek[21] ?? Decode(21, 481, 20);}
        public static string L(){return fek[22] ?? Decode(22, 501, 29);}
        /// <summary>
        /// A one-byte slice. Here the decoded text is always a single character, because a lone
        /// byte can only be a complete character if it is ASCII. Any other byte decodes to U+FFFD.
        /// </summary>
        public static string l(){return fek[23] ?? Decode(23, 530, 1);}
        /// <summary>
        /// A zero-length slice. It starts at 531, the same offset as the next accessor, because it
        /// consumes no bytes. GetString returns a zero-length string, which is non-null, so the
        /// slot is still filled and later calls skip decoding.
        /// </summary>
        public static string M(){return fek[24] ?? Decode(24, 531, 0);}
        /// <summary>
        /// Starts at 531 as well, since the slice before it has length 0. It takes the single byte
        /// that follows offset 530.
        /// </summary>
        public static string m(){return fek[25] ?? Decode(25, 531, 1);}
        public static string N(){return fek[26] ?? Decode(26, 532, 19);}
        public static string n(){return fek[27] ?? Decode(27, 551, 19);}
        public static string O(){return fek[28] ?? Decode(28, 570, 11);}
        public static string o(){return fek[29] ?? Decode(29, 581, 46);}
        public static string P(){return fek[30] ?? Decode(30, 627, 4);}
        public static string p(){return fek[31] ?? Decode(31, 631, 15);}
        public static string Q(){return fek[32] ?? Decode(32, 646, 12);}
        /// <summary>
        /// The largest slot in the first block of longer texts, at 76 bytes (658 + 76 = 734, where
        /// R begins).
        /// </summary>
        public static string q(){return fek[33] ?? Decode(33, 658, 76);}
        public static string R(){return fek[34] ?? Decode(34, 734, 4);}
        public static string r(){return fek[35] ?? Decode(35, 738, 9);}
        public static string S(){return fek[36] ?? Decode(36, 747, 9);}
        public static string s(){return fek[37] ?? Decode(37, 756, 13);}
        public static string T(){return fek[38] ?? Decode(38, 769, 31);}
        public static string t(){return fek[39] ?? Decode(39, 800, 28);}
        public static string U(){return fek[40] ?? Decode(40, 828, 18);}
        public static string u(){return fek[41] ?? Decode(41, 846, 29);}
        public static string V(){return fek[42] ?? Decode(42, 875, 17);}
        public static string v(){return fek[43] ?? Decode(43, 892, 26);}
        public static string W(){return fek[44] ?? Decode(44, 918, 26);}
        public static string w(){return fek[45] ?? Decode(45, 944, 34);}
        public static string X(){return fek[46] ?? Decode(46, 978, 18);}
        public static string x(){return fek[47] ?? Decode(47, 996, 19);}
        public static string Y(){return fek[48] ?? Decode(48, 1015, 19);}
        public static string y(){return fek[49] ?? Decode(49, 1034, 24);}
        public static string Z(){return fek[50] ?? Decode(50, 1058, 24);}
        public static string z(){return fek[51] ?? Decode(51, 1082, 23);}
        public static string aA(){return fek[52] ?? Decode(52, 1105, 22);}
        public static string aa(){return fek[53] ?? Decode(53, 1127, 27);}
        public static string aB(){return fek[54] ?? Decode(54, 1154, 24);}
        public static string ab(){return fek[55] ?? Decode(55, 1178, 28);}
        public static string aC(){return fek[56] ?? Decode(56, 1206, 18);}
        public static string ac(){return fek[57] ?? Decode(57, 1224, 18);}
        public static string aD(){return fek[58] ?? Decode(58, 1242, 15);}
        public static string ad(){return fek[59] ?? Decode(59, 1257, 23);}
        public static string aE(){return fek[60] ?? Decode(60, 1280, 25);}
        public static string ae(){return fek[61] ?? Decode(61, 1305, 26);}
        public static string aF(){return fek[62] ?? Decode(62, 1331, 29);}
        public static string af(){return fek[63] ?? Decode(63, 1360, 25);}
        public static string aG(){return fek[64] ?? Decode(64, 1385, 22);}
        public static string ag(){return fek[65] ?? Decode(65, 1407, 17);}
        public static string aH(){return fek[66] ?? Decode(66, 1424, 16);}
        public static string ah(){return fek[67] ?? Decode(67, 1440, 25);}
        public static string aI(){return fek[68] ?? Decode(68, 1465, 31);}
        public static string ai(){return fek[69] ?? Decode(69, 1496, 23);}
        public static string aJ(){return fek[70] ?? Decode(70, 1519, 20);}
        public static string aj(){return fek[71] ?? Decode(71, 1539, 22);}
        public static string aK(){return fek[72] ?? Decode(72, 1561, 22);}
        public static string ak(){return fek[73] ?? Decode(73, 1583, 24);}
        public static string aL(){return fek[74] ?? Decode(74, 1607, 17);}
        public static string al(){return fek[75] ?? Decode(75, 1624, 16);}
        public static string aM(){return fek[76] ?? Decode(76, 1640, 24);}
        public static string am(){return fek[77] ?? Decode(77, 1664, 19);}
        public static string aN(){return fek[78] ?? Decode(78, 1683, 22);}
        public static string an(){return fek[79] ?? Decode(79, 1705, 23);}
        public static string aO(){return fek[80] ?? Decode(80, 1728, 20);}
        public static string ao(){return fek[81] ?? Decode(81, 1748, 25);}
        public static string aP(){return fek[82] ?? Decode(82, 1773, 17);}
        /// <summary>
        /// From here through the next several accessors the slices are short, 3 to 8 bytes each.
        /// The offsets still advance strictly by length, for example 1790 + 3 = 1793 for aQ.
        /// </summary>
        public static string ap(){return fek[83] ?? Decode(83, 1790, 3);}
        public static string aQ(){return fek[84] ?? Decode(84, 1793, 4);}
        public static string aq(){return fek[85] ?? Decode(85, 1797, 5);}
        public static string aR(){return fek[86] ?? Decode(86, 1802, 5);}
        public static string ar(){return fek[87] ?? Decode(87, 1807, 4);}
        public static string aS(){return fek[88] ?? Decode(88, 1811, 3);}
        /// <summary>
        /// The '@' prefix is needed only because "as" is a C# keyword. The member name is still
        /// "as" for callers.
        /// </summary>
        public static string @as(){return fek[89] ?? Decode(89, 1814, 6);}
        public static string aT(){return fek[90] ?? Decode(90, 1820, 4);}
        public static string at(){return fek[91] ?? Decode(91, 1824, 8);}
        public static string aU(){return fek[92] ?? Decode(92, 1832, 4);}
        public static string au(){return fek[93] ?? Decode(93, 1836, 12);}
        /// <summary>
        /// A slice far larger than its neighbours: 1848 + 73 = 1921, where av starts.
        /// </summary>
        public static string aV(){return fek[94] ?? Decode(94, 1848, 73);}
        public static string av(){return fek[95] ?? Decode(95, 1921, 55);}
        public static string aW(){return fek[96] ?? Decode(96, 1976, 56);}
        public static string aw(){return fek[97] ?? Decode(97, 2032, 3);}
        public static string aX(){return fek[98] ?? Decode(98, 2035, 6);}
        public static string ax(){return fek[99] ?? Decode(99, 2041, 5);}
        public static string aY(){return fek[100] ?? Decode(100, 2046, 73);}
        public static string ay(){return fek[101] ?? Decode(101, 2119, 50);}
        public static string aZ(){return fek[102] ?? Decode(102, 2169, 9);}
        public static string az(){return fek[103] ?? Decode(103, 2178, 18);}
        public static string BA(){return fek[104] ?? Decode(104, 2196, 11);}
        public static string Ba(){return fek[105] ?? Decode(105, 2207, 2);}
        public static string BB(){return fek[106] ?? Decode(106, 2209, 7);}
        public static string Bb(){return fek[107] ?? Decode(107, 2216, 45);}
        public static string BC(){return fek[108] ?? Decode(108, 2261, 15);}
        public static string Bc(){return fek[109] ?? Decode(109, 2276, 3);}
        public static string BD(){return fek[110] ?? Decode(110, 2279, 4);}
        public static string Bd(){return fek[111] ?? Decode(111, 2283, 5);}
        public static string BE(){return fek[112] ?? Decode(112, 2288, 27);}
        public static string Be(){return fek[113] ?? Decode(113, 2315, 8);}
        /// <summary>
        /// This run of slots 114 through 127 is made of consecutive 2-byte slices from 2323 to
        /// 2351. Each decodes to either two one-byte characters or one two-byte character,
        /// depending on the bytes stored.
        /// </summary>
        public static string BF(){return fek[114] ?? Decode(114, 2323, 2);}
        public static string Bf(){return fek[115] ?? Decode(115, 2325, 2);}
        public static string BG(){return fek[116] ?? Decode(116, 2327, 2);}
        public static string Bg(){return fek[117] ?? Decode(117, 2329, 2);}
        public static string BH(){return fek[118] ?? Decode(118, 2331, 2);}
        public static string Bh(){return fek[119] ?? Decode(119, 2333, 2);}
        public static string BI(){return fek[120] ?? Decode(120, 2335, 2);}
        public static string Bi(){return fek[121] ?? Decode(121, 2337, 2);}
        public static string BJ(){return fek[122] ?? Decode(122, 2339, 2);}
        public static string Bj(){return fek[123] ?? Decode(123, 2341, 2);}
        public static string BK(){return fek[124] ?? Decode(124, 2343, 2);}
        public static string Bk(){return fek[125] ?? Decode(125, 2345, 2);}
        public static string BL(){return fek[126] ?? Decode(126, 2347, 2);}
        public static string Bl(){return fek[127] ?? Decode(127, 2349, 2);}
        /// <summary>
        /// The 2-byte run ends here. This slice and the next two are 3 bytes each, so offsets
        /// advance 2351, 2354, 2357, 2360.
        /// </summary>
        public static string BM(){return fek[128] ?? Decode(128, 2351, 3);}
        public static string Bm(){return fek[129] ?? Decode(129, 2354, 3);}
        public static string BN(){return fek[130] ?? Decode(130, 2357, 3);}
        public static string Bn(){return fek[131] ?? Decode(131, 2360, 4);}
        public static string BO(){return fek[132] ?? Decode(132, 2364, 4);}
        public static string Bo(){return fek[133] ?? Decode(133, 2368, 4);}
        public static string BP(){return fek[134] ?? Decode(134, 2372, 4);}
        /// <summary>
        /// Two consecutive 1-byte slices, at 2376 and 2377. Their offsets differ by exactly one.
        /// </summary>
        public static string Bp(){return fek[135] ?? Decode(135, 2376, 1);}
        public static string BQ(){return fek[136] ?? Decode(136, 2377, 1);}
        public static string Bq(){return fek[137] ?? Decode(137, 2378, 3);}
        public static string BR(){return fek[138] ?? Decode(138, 2381, 5);}
        public static string Br(){return fek[139] ?? Decode(139, 2386, 3);}
        public static string BS(){return fek[140] ?? Decode(140, 2389, 3);}
        public static string Bs(){return fek[141] ?? Decode(141, 2392, 2);}
        public static string BT(){return fek[142] ?? Decode(142, 2394, 4);}
        public static string Bt(){return fek[143] ?? Decode(143, 2398, 6);}
        public static string BU(){return fek[144] ?? Decode(144, 2404, 7);}
        public static string Bu(){return fek[145] ?? Decode(145, 2411, 13);}
        public static string BV(){return fek[146] ?? Decode(146, 2424, 10);}
        public static string Bv(){return fek[147] ?? Decode(147, 2434, 12);}
        public static string BW(){return fek[148] ?? Decode(148, 2446, 2);}
        public static string Bw(){return fek[149] ?? Decode(149, 2448, 2);}
        public static string BX(){return fek[150] ?? Decode(150, 2450, 5);}
        public static string Bx(){return fek[151] ?? Decode(151, 2455, 9);}
        public static string BY(){return fek[152] ?? Decode(152, 2464, 1);}
        public static string By(){return fek[153] ?? Decode(153, 2465, 13);}
        public static string BZ(){return fek[154] ?? Decode(154, 2478, 12);}
        public static string Bz(){return fek[155] ?? Decode(155, 2490, 12);}
        public static string bA(){return fek[156] ?? Decode(156, 2502, 7);}
        public static string ba(){return fek[157] ?? Decode(157, 2509, 1);}
        public static string bB(){return fek[158] ?? Decode(158, 2510, 10);}
        public static string bb(){return fek[159] ?? Decode(159, 2520, 15);}
        public static string bC(){return fek[160] ?? Decode(160, 2535, 13);}
        public static string bc(){return fek[161] ?? Decode(161, 2548, 27);}
        public static string bD(){return fek[162] ?? Decode(162, 2575, 9);}
        public static string bd(){return fek[163] ?? Decode(163, 2584, 14);}
        public static string bE(){return fek[164] ?? Decode(164, 2598, 14);}
        public static string be(){return fek[165] ?? Decode(165, 2612, 6);}
        /// <summary>
        /// A 96-byte slice. The next offset, 2714, equals 2618 + 96.
        /// </summary>
        public static string bF(){return fek[166] ?? Decode(166, 2618, 96);}
        public static string bf(){return fek[167] ?? Decode(167, 2714, 18);}
        public static string bG(){return fek[168] ?? Decode(168, 2732, 16);}
        public static string bg(){return fek[169] ?? Decode(169, 2748, 24);}
        public static string bH(){return fek[170] ?? Decode(170, 2772, 8);}
        public static string bh(){return fek[171] ?? Decode(171, 2780, 4);}
        public static string bI(){return fek[172] ?? Decode(172, 2784, 4);}
        public static string bi(){return fek[173] ?? Decode(173, 2788, 5);}
        public static string bJ(){return fek[174] ?? Decode(174, 2793, 5);}
        public static string bj(){return fek[175] ?? Decode(175, 2798, 5);}
        public static string bK(){return fek[176] ?? Decode(176, 2803, 5);}
        public static string bk(){return fek[177] ?? Decode(177, 2808, 14);}
        public static string bL(){return fek[178] ?? Decode(178, 2822, 8);}
        public static string bl(){return fek[179] ?? Decode(179, 2830, 13);}
        public static string bM(){return fek[180] ?? Decode(180, 2843, 15);}
        public static string bm(){return fek[181] ?? Decode(181, 2858, 17);}
        public static string bN(){return fek[182] ?? Decode(182, 2875, 58);}
        public static string bn(){return fek[183] ?? Decode(183, 2933, 7);}
        public static string bO(){return fek[184] ?? Decode(184, 2940, 27);}
        public static string bo(){return fek[185] ?? Decode(185, 2967, 11);}
        public static string bP(){return fek[186] ?? Decode(186, 2978, 4);}
        public static string bp(){return fek[187] ?? Decode(187, 2982, 4);}
        public static string bQ(){return fek[188] ?? Decode(188, 2986, 6);}
        public static string bq(){return fek[189] ?? Decode(189, 2992, 42);}
        public static string bR(){return fek[190] ?? Decode(190, 3034, 50);}
        public static string br(){return fek[191] ?? Decode(191, 3084, 5);}
        public static string bS(){return fek[192] ?? Decode(192, 3089, 6);}
        public static string bs(){return fek[193] ?? Decode(193, 3095, 5);}
        public static string bT(){return fek[194] ?? Decode(194, 3100, 5);}
        public static string bt(){return fek[195] ?? Decode(195, 3105, 10);}
        public static string bU(){return fek[196] ?? Decode(196, 3115, 5);}
        public static string bu(){return fek[197] ?? Decode(197, 3120, 19);}
        public static string bV(){return fek[198] ?? Decode(198, 3139, 6);}
        public static string bv(){return fek[199] ?? Decode(199, 3145, 3);}
        public static string bW(){return fek[200] ?? Decode(200, 3148, 2);}
        public static string bw(){return fek[201] ?? Decode(201, 3150, 14);}
        public static string bX(){return fek[202] ?? Decode(202, 3164, 1);}
        public static string bx(){return fek[203] ?? Decode(203, 3165, 20);}
        public static string bY(){return fek[204] ?? Decode(204, 3185, 10);}
        public static string by(){return fek[205] ?? Decode(205, 3195, 10);}
        public static string bZ(){return fek[206] ?? Decode(206, 3205, 69);}
        public static string bz(){return fek[207] ?? Decode(207, 3274, 13);}
        public static string CA(){return fek[208] ?? Decode(208, 3287, 72);}
        public static string Ca(){return fek[209] ?? Decode(209, 3359, 15);}
        public static string CB(){return fek[210] ?? Decode(210, 3374, 27);}
        public static string Cb(){return fek[211] ?? Decode(211, 3401, 21);}
        public static string CC(){return fek[212] ?? Decode(212, 3422, 24);}
        public static string Cc(){return fek[213] ?? Decode(213, 3446, 23);}
        public static string CD(){return fek[214] ?? Decode(214, 3469, 45);}
        public static string Cd(){return fek[215] ?? Decode(215, 3514, 11);}
        public static string CE(){return fek[216] ?? Decode(216, 3525, 19);}
        public static string Ce(){return fek[217] ?? Decode(217, 3544, 18);}
        public static string CF(){return fek[218] ?? Decode(218, 3562, 4);}
        public static string Cf(){return fek[219] ?? Decode(219, 3566, 28);}
        public static string CG(){return fek[220] ?? Decode(220, 3594, 13);}
        public static string Cg(){return fek[221] ?? Decode(221, 3607, 14);}
        public static string CH(){return fek[222] ?? Decode(222, 3621, 10);}
        public static string Ch(){return fek[223] ?? Decode(223, 3631, 2);}
        public static string CI(){return fek[224] ?? Decode(224, 3633, 35);}
        public static string Ci(){return fek[225] ?? Decode(225, 3668, 1);}
        public static string CJ(){return fek[226] ?? Decode(226, 3669, 16);}
        public static string Cj(){return fek[227] ?? Decode(227, 3685, 4);}
        public static string CK(){return fek[228] ?? Decode(228, 3689, 1);}
        public static string Ck(){return fek[229] ?? Decode(229, 3690, 20);}
        public static string CL(){return fek[230] ?? Decode(230, 3710, 13);}
        public static string Cl(){return fek[231] ?? Decode(231, 3723, 35);}
        public static string CM(){return fek[232] ?? Decode(232, 3758, 20);}
        public static string Cm(){return fek[233] ?? Decode(233, 3778, 31);}
        public static string CN(){return fek[234] ?? Decode(234, 3809, 14);}
        public static string Cn(){return fek[235] ?? Decode(235, 3823, 1);}
        public static string CO(){return fek[236] ?? Decode(236, 3824, 43);}
        public static string Co(){return fek[237] ?? Decode(237, 3867, 9);}
        public static string CP(){return fek[238] ?? Decode(238, 3876, 7);}
        public static string Cp(){return fek[239] ?? Decode(239, 3883, 9);}
        public static string CQ(){return fek[240] ?? Decode(240, 3892, 10);}
        public static string Cq(){return fek[241] ?? Decode(241, 3902, 11);}
        public static string CR(){return fek[242] ?? Decode(242, 3913, 7);}
        public static string Cr(){return fek[243] ?? Decode(243, 3920, 6);}
        public static string CS(){return fek[244] ?? Decode(244, 3926, 10);}
        public static string Cs(){return fek[245] ?? Decode(245, 3936, 2);}
        public static string CT(){return fek[246] ?? Decode(246, 3938, 18);}
        public static string Ct(){return fek[247] ?? Decode(247, 3956, 37);}
        public static string CU(){return fek[248] ?? Decode(248, 3993, 19);}
        public static string Cu(){return fek[249] ?? Decode(249, 4012, 30);}
        public static string CV(){return fek[250] ?? Decode(250, 4042, 3);}
        public static string Cv(){return fek[251] ?? Decode(251, 4045, 24);}
        public static string CW(){return fek[252] ?? Decode(252, 4069, 16);}
        public static string Cw(){return fek[253] ?? Decode(253, 4085, 11);}
        /// <summary>
        /// Offset 4096 is simply Cw's 4085 + 11. Nothing special happens at this boundary.
        /// </summary>
        public static string CX(){return fek[254] ?? Decode(254, 4096, 23);}
        public static string Cx(){return fek[255] ?? Decode(255, 4119, 14);}
        public static string CY(){return fek[256] ?? Decode(256, 4133, 3);}
        public static string Cy(){return fek[257] ?? Decode(257, 4136, 7);}
        public static string CZ(){return fek[258] ?? Decode(258, 4143, 18);}
        public static string Cz(){return fek[259] ?? Decode(259, 4161, 10);}
        public static string cA(){return fek[260] ?? Decode(260, 4171, 11);}
        public static string ca(){return fek[261] ?? Decode(261, 4182, 11);}
        public static string cB(){return fek[262] ?? Decode(262, 4193, 2);}
        public static string cb(){return fek[263] ?? Decode(263, 4195, 2);}
        public static string cC(){return fek[264] ?? Decode(264, 4197, 2);}
        public static string cc(){return fek[265] ?? Decode(265, 4199, 2);}
        public static string cD(){return fek[266] ?? Decode(266, 4201, 2);}
        public static string cd(){return fek[267] ?? Decode(267, 4203, 24);}
        public static string cE(){return fek[268] ?? Decode(268, 4227, 18);}
        public static string ce(){return fek[269] ?? Decode(269, 4245, 19);}
        public static string cF(){return fek[270] ?? Decode(270, 4264, 13);}
        public static string cf(){return fek[271] ?? Decode(271, 4277, 21);}
        public static string cG(){return fek[272] ?? Decode(272, 4298, 37);}
        public static string cg(){return fek[273] ?? Decode(273, 4335, 17);}
        public static string cH(){return fek[274] ?? Decode(274, 4352, 2);}
        public static string ch(){return fek[275] ?? Decode(275, 4354, 31);}
        public static string cI(){return fek[276] ?? Decode(276, 4385, 10);}
        public static string ci(){return fek[277] ?? Decode(277, 4395, 16);}
        public static string cJ(){return fek[278] ?? Decode(278, 4411, 18);}
        public static string cj(){return fek[279] ?? Decode(279, 4429, 8);}
        public static string cK(){return fek[280] ?? Decode(280, 4437, 7);}
        public static string ck(){return fek[281] ?? Decode(281, 4444, 22);}
        public static string cL(){return fek[282] ?? Decode(282, 4466, 61);}
        public static string cl(){return fek[283] ?? Decode(283, 4527, 10);}
        public static string cM(){return fek[284] ?? Decode(284, 4537, 32);}
        public static string cm(){return fek[285] ?? Decode(285, 4569, 18);}
        public static string cN(){return fek[286] ?? Decode(286, 4587, 11);}
        public static string cn(){return fek[287] ?? Decode(287, 4598, 4);}
        public static string cO(){return fek[288] ?? Decode(288, 4602, 13);}
        /// <summary>
        /// The longest single slice in the block, at 129 bytes, ending at 4744 where cP begins. Its
        /// decoded string can be shorter than 129 characters if it contains multi-byte sequences.
        /// </summary>
        public static string co(){return fek[289] ?? Decode(289, 4615, 129);}
        public static string cP(){return fek[290] ?? Decode(290, 4744, 1);}
        public static string cp(){return fek[291] ?? Decode(291, 4745, 22);}
        public static string cQ(){return fek[292] ?? Decode(292, 4767, 42);}
        public static string cq(){return fek[293] ?? Decode(293, 4809, 18);}
        public static string cR(){return fek[294] ?? Decode(294, 4827, 8);}
        public static string cr(){return fek[295] ?? Decode(295, 4835, 82);}
        public static string cS(){return fek[296] ?? Decode(296, 4917, 73);}
        public static string cs(){return fek[297] ?? Decode(297, 4990, 3);}
        public static string cT(){return fek[298] ?? Decode(298, 4993, 16);}
        public static string ct(){return fek[299] ?? Decode(299, 5009, 3);}
        public static string cU(){return fek[300] ?? Decode(300, 5012, 28);}
        public static string cu(){return fek[301] ?? Decode(301, 5040, 43);}
        public static string cV(){return fek[302] ?? Decode(302, 5083, 18);}
        public static string cv(){return fek[303] ?? Decode(303, 5101, 35);}
        public static string cW(){return fek[304] ?? Decode(304, 5136, 8);}
        public static string cw(){return fek[305] ?? Decode(305, 5144, 6);}
        public static string cX(){return fek[306] ?? Decode(306, 5150, 5);}
        public static string cx(){return fek[307] ?? Decode(307, 5155, 3);}
        public static string cY(){return fek[308] ?? Decode(308, 5158, 46);}
        public static string cy(){return fek[309] ?? Decode(309, 5204, 8);}
        public static string cZ(){return fek[310] ?? Decode(310, 5212, 4);}
        public static string cz(){return fek[311] ?? Decode(311, 5216, 6);}
        public static string DA(){return fek[312] ?? Decode(312, 5222, 5);}
        public static string Da(){return fek[313] ?? Decode(313, 5227, 13);}
        public static string DB(){return fek[314] ?? Decode(314, 5240, 10);}
        public static string Db(){return fek[315] ?? Decode(315, 5250, 13);}
        public static string DC(){return fek[316] ?? Decode(316, 5263, 4);}
        public static string Dc(){return fek[317] ?? Decode(317, 5267, 3);}
        public static string DD(){return fek[318] ?? Decode(318, 5270, 10);}
        public static string Dd(){return fek[319] ?? Decode(319, 5280, 10);}
        public static string DE(){return fek[320] ?? Decode(320, 5290, 6);}
        public static string De(){return fek[321] ?? Decode(321, 5296, 8);}
        public static string DF(){return fek[322] ?? Decode(322, 5304, 34);}
        public static string Df(){return fek[323] ?? Decode(323, 5338, 5);}
        public static string DG(){return fek[324] ?? Decode(324, 5343, 4);}
        public static string Dg(){return fek[325] ?? Decode(325, 5347, 17);}
        public static string DH(){return fek[326] ?? Decode(326, 5364, 8);}
        public static string Dh(){return fek[327] ?? Decode(327, 5372, 21);}
        public static string DI(){return fek[328] ?? Decode(328, 5393, 16);}
        public static string Di(){return fek[329] ?? Decode(329, 5409, 6);}
        public static string DJ(){return fek[330] ?? Decode(330, 5415, 7);}
        public static string Dj(){return fek[331] ?? Decode(331, 5422, 8);}
        public static string DK(){return fek[332] ?? Decode(332, 5430, 8);}
        public static string Dk(){return fek[333] ?? Decode(333, 5438, 34);}
        public static string DL(){return fek[334] ?? Decode(334, 5472, 5);}
        /// <summary>
        /// Two adjacent large slices, 99 and 104 bytes. DM starts at 5477 + 99 = 5576 and ends at
        /// 5680, where Dm starts.
        /// </summary>
        public static string Dl(){return fek[335] ?? Decode(335, 5477, 99);}
        public static string DM(){return fek[336] ?? Decode(336, 5576, 104);}
        public static string Dm(){return fek[337] ?? Decode(337, 5680, 19);}
        public static string DN(){return fek[338] ?? Decode(338, 5699, 34);}
        public static string Dn(){return fek[339] ?? Decode(339, 5733, 10);}
        public static string DO(){return fek[340] ?? Decode(340, 5743, 16);}
        public static string Do(){return fek[341] ?? Decode(341, 5759, 5);}
        public static string DP(){return fek[342] ?? Decode(342, 5764, 12);}
        public static string Dp(){return fek[343] ?? Decode(343, 5776, 44);}
        public static string DQ(){return fek[344] ?? Decode(344, 5820, 59);}
        public static string Dq(){return fek[345] ?? Decode(345, 5879, 13);}
        public static string DR(){return fek[346] ?? Decode(346, 5892, 12);}
        public static string Dr(){return fek[347] ?? Decode(347, 5904, 33);}
        public static string DS(){return fek[348] ?? Decode(348, 5937, 31);}
        public static string Ds(){return fek[349] ?? Decode(349, 5968, 5);}
        public static string DT(){return fek[350] ?? Decode(350, 5973, 6);}
        public static string Dt(){return fek[351] ?? Decode(351, 5979, 7);}
        public static string DU(){return fek[352] ?? Decode(352, 5986, 8);}
        public static string Du(){return fek[353] ?? Decode(353, 5994, 7);}
        public static string DV(){return fek[354] ?? Decode(354, 6001, 8);}
        public static string Dv(){return fek[355] ?? Decode(355, 6009, 12);}
        public static string DW(){return fek[356] ?? Decode(356, 6021, 7);}
        public static string Dw(){return fek[357] ?? Decode(357, 6028, 5);}
        public static string DX(){return fek[358] ?? Decode(358, 6033, 34);}
        public static string Dx(){return fek[359] ?? Decode(359, 6067, 5);}
        public static string DY(){return fek[360] ?? Decode(360, 6072, 17);}
        public static string Dy(){return fek[361] ?? Decode(361, 6089, 61);}
        /// <summary>
        /// A 2-byte slice followed by four 1-byte slices at 6152 through 6155. Each of those four
        /// decodes to exactly one character.
        /// </summary>
        public static string DZ(){return fek[362] ?? Decode(362, 6150, 2);}
        public static string Dz(){return fek[363] ?? Decode(363, 6152, 1);}
        public static string dA(){return fek[364] ?? Decode(364, 6153, 1);}
        public static string da(){return fek[365] ?? Decode(365, 6154, 1);}
        public static string dB(){return fek[366] ?? Decode(366, 6155, 1);}
        public static string db(){return fek[367] ?? Decode(367, 6156, 24);}
        public static string dC(){return fek[368] ?? Decode(368, 6180, 19);}
        public static string dc(){return fek[369] ?? Decode(369, 6199, 4);}
        public static string dD(){return fek[370] ?? Decode(370, 6203, 3);}
        public static string dd(){return fek[371] ?? Decode(371, 6206, 25);}
        public static string dE(){return fek[372] ?? Decode(372, 6231, 79);}
        public static string de(){return fek[373] ?? Decode(373, 6310, 55);}
        /// <summary>
        /// The final slice ends at 6365 + 47 = 6412. This is the minimum length fej must have for
        /// every accessor to decode without throwing.
        /// </summary>
        public static string dF(){return fek[374] ?? Decode(374, 6365, 47);}
    }
}
