/*
 * Provides 345 parameterless static accessors on the partial class bgq, each bound to one slot of
 * fek from 6370 through 6714 in declaration order. Each accessor returns the element of fek at its
 * slot when that element is not null. Otherwise it returns whatever fel yields for the slot index
 * and two further integers. Read as a start and a count, those integers tile one unbroken range:
 * every call's start is the previous call's start plus its count, running from 229845 up to
 * 234893. No accessor calls another, so they can be called in any order, and this code only reads
 * fek.
 */
namespace baa
{
    internal partial class bgq
    {
        /// <summary>
        /// The ?? operator evaluates fek[6370] once, and only a null result leads to the call to
        /// fel. A non-null slot is returned as it is and fel is skipped. Worked through: start
        /// 229845 plus count 18 gives 229863, which is exactly the start BJn uses below, so the two
        /// spans meet with no gap or overlap.
        /// </summary>
        public static string BJN() =>
            fek[6370] ?? fel(6370, 229845, 18);

        /// <summary>
        /// Names that differ only in letter case, such as BJN and BJn, are separate members because
        /// C# is case-sensitive. They map to the neighbouring slots 6370 and 6371. Here 229863 + 11
        /// = 229874, the start taken by BJO.
        /// </summary>
        public static string BJn() =>
            fek[6371] ?? fel(6371, 229863, 11);

        /// <summary>
        /// None of these accessors takes a lock. Two threads that both find slot 6372 null may each
        /// call fel before either sees a non-null value, and each thread gets whatever its own call
        /// to fel returns. 229874 + 28 = 229902 for BJo.
        /// </summary>
        public static string BJO() =>
            fek[6372] ?? fel(6372, 229874, 28);

        /// <summary>
        /// This accessor never writes to fek. A later call skips fel only if something outside this
        /// method has set slot 6373 to a non-null value in the meantime. 229902 + 36 = 229938.
        /// </summary>
        public static string BJo() =>
            fek[6373] ?? fel(6373, 229902, 36);

        public static string BJP() =>
            fek[6374] ?? fel(6374, 229938, 37);

        public static string BJp() =>
            fek[6375] ?? fel(6375, 229975, 46);

        /// <summary>
        /// Slot numbers follow declaration order. BJQ is the seventh accessor, so it uses 6370 + 6
        /// = 6376, and its start of 230021 is 229975 + 46 from BJp.
        /// </summary>
        public static string BJQ() =>
            fek[6376] ?? fel(6376, 230021, 6);

        public static string BJq() =>
            fek[6377] ?? fel(6377, 230027, 6);

        /// <summary>
        /// A count of 2 is the smallest in this file. From 230033 it covers positions 230033 and
        /// 230034, so BJr begins at 230035.
        /// </summary>
        public static string BJR() =>
            fek[6378] ?? fel(6378, 230033, 2);

        public static string BJr() =>
            fek[6379] ?? fel(6379, 230035, 5);

        public static string BJS() =>
            fek[6380] ?? fel(6380, 230040, 9);

        public static string BJs() =>
            fek[6381] ?? fel(6381, 230049, 3);

        public static string BJT() =>
            fek[6382] ?? fel(6382, 230052, 7);

        public static string BJt() =>
            fek[6383] ?? fel(6383, 230059, 7);

        public static string BJU() =>
            fek[6384] ?? fel(6384, 230066, 6);

        public static string BJu() =>
            fek[6385] ?? fel(6385, 230072, 6);

        public static string BJV() =>
            fek[6386] ?? fel(6386, 230078, 8);

        public static string BJv() =>
            fek[6387] ?? fel(6387, 230086, 21);

        /// <summary>
        /// 230107 + 10 = 230117 is BJw's start, which continues the rule that each start is the
        /// previous start plus the previous count.
        /// </summary>
        public static string BJW() =>
            fek[6388] ?? fel(6388, 230107, 10);

        public static string BJw() =>
            fek[6389] ?? fel(6389, 230117, 9);

        public static string BJX() =>
            fek[6390] ?? fel(6390, 230126, 13);

        public static string BJx() =>
            fek[6391] ?? fel(6391, 230139, 14);

        public static string BJY() =>
            fek[6392] ?? fel(6392, 230153, 11);

        public static string BJy() =>
            fek[6393] ?? fel(6393, 230164, 12);

        public static string BJZ() =>
            fek[6394] ?? fel(6394, 230176, 10);

        public static string BJz() =>
            fek[6395] ?? fel(6395, 230186, 4);

        /// <summary>
        /// The names move from a BJ prefix to a Bj prefix here, but the slots and starts carry on
        /// without a break. 230186 + 4 from BJz lands on 230190, and slot 6395 is followed by 6396.
        /// </summary>
        public static string BjA() =>
            fek[6396] ?? fel(6396, 230190, 10);

        public static string Bja() =>
            fek[6397] ?? fel(6397, 230200, 11);

        public static string BjB() =>
            fek[6398] ?? fel(6398, 230211, 14);

        public static string Bjb() =>
            fek[6399] ?? fel(6399, 230225, 21);

        public static string BjC() =>
            fek[6400] ?? fel(6400, 230246, 31);

        public static string Bjc() =>
            fek[6401] ?? fel(6401, 230277, 6);

        public static string BjD() =>
            fek[6402] ?? fel(6402, 230283, 8);

        public static string Bjd() =>
            fek[6403] ?? fel(6403, 230291, 7);

        /// <summary>
        /// A count of 47 from 230298 runs through 230344, so Bje starts at 230345. Changing any
        /// count in this file without shifting every later start would break the back-to-back
        /// layout.
        /// </summary>
        public static string BjE() =>
            fek[6404] ?? fel(6404, 230298, 47);

        public static string Bje() =>
            fek[6405] ?? fel(6405, 230345, 6);

        public static string BjF() =>
            fek[6406] ?? fel(6406, 230351, 2);

        public static string Bjf() =>
            fek[6407] ?? fel(6407, 230353, 3);

        public static string BjG() =>
            fek[6408] ?? fel(6408, 230356, 4);

        /// <summary>
        /// 230360 + 45 = 230405. BjH and Bjh that follow each take only 2, at 230405 and 230407.
        /// </summary>
        public static string Bjg() =>
            fek[6409] ?? fel(6409, 230360, 45);

        public static string BjH() =>
            fek[6410] ?? fel(6410, 230405, 2);

        public static string Bjh() =>
            fek[6411] ?? fel(6411, 230407, 2);

        /// <summary>
        /// A count of 53 spans 230409 through 230461, so Bji starts at 230462.
        /// </summary>
        public static string BjI() =>
            fek[6412] ?? fel(6412, 230409, 53);

        public static string Bji() =>
            fek[6413] ?? fel(6413, 230462, 7);

        public static string BjJ() =>
            fek[6414] ?? fel(6414, 230469, 12);

        public static string Bjj() =>
            fek[6415] ?? fel(6415, 230481, 11);

        public static string BjK() =>
            fek[6416] ?? fel(6416, 230492, 13);

        public static string Bjk() =>
            fek[6417] ?? fel(6417, 230505, 4);

        public static string BjL() =>
            fek[6418] ?? fel(6418, 230509, 10);

        public static string Bjl() =>
            fek[6419] ?? fel(6419, 230519, 4);

        public static string BjM() =>
            fek[6420] ?? fel(6420, 230523, 2);

        public static string Bjm() =>
            fek[6421] ?? fel(6421, 230525, 5);

        public static string BjN() =>
            fek[6422] ?? fel(6422, 230530, 20);

        public static string Bjn() =>
            fek[6423] ?? fel(6423, 230550, 10);

        public static string BjO() =>
            fek[6424] ?? fel(6424, 230560, 3);

        public static string Bjo() =>
            fek[6425] ?? fel(6425, 230563, 6);

        public static string BjP() =>
            fek[6426] ?? fel(6426, 230569, 3);

        public static string Bjp() =>
            fek[6427] ?? fel(6427, 230572, 6);

        public static string BjQ() =>
            fek[6428] ?? fel(6428, 230578, 6);

        public static string Bjq() =>
            fek[6429] ?? fel(6429, 230584, 9);

        public static string BjR() =>
            fek[6430] ?? fel(6430, 230593, 6);

        public static string Bjr() =>
            fek[6431] ?? fel(6431, 230599, 2);

        public static string BjS() =>
            fek[6432] ?? fel(6432, 230601, 3);

        public static string Bjs() =>
            fek[6433] ?? fel(6433, 230604, 6);

        public static string BjT() =>
            fek[6434] ?? fel(6434, 230610, 10);

        /// <summary>
        /// A count of 59 from 230620 reaches 230679, the start used by BjU. The same count appears
        /// again at slot 6439 (230692 + 59 = 230751).
        /// </summary>
        public static string Bjt() =>
            fek[6435] ?? fel(6435, 230620, 59);

        public static string BjU() =>
            fek[6436] ?? fel(6436, 230679, 3);

        public static string Bju() =>
            fek[6437] ?? fel(6437, 230682, 2);

        public static string BjV() =>
            fek[6438] ?? fel(6438, 230684, 8);

        public static string Bjv() =>
            fek[6439] ?? fel(6439, 230692, 59);

        public static string BjW() =>
            fek[6440] ?? fel(6440, 230751, 8);

        public static string Bjw() =>
            fek[6441] ?? fel(6441, 230759, 4);

        public static string BjX() =>
            fek[6442] ?? fel(6442, 230763, 4);

        public static string Bjx() =>
            fek[6443] ?? fel(6443, 230767, 6);

        public static string BjY() =>
            fek[6444] ?? fel(6444, 230773, 9);

        public static string Bjy() =>
            fek[6445] ?? fel(6445, 230782, 3);

        public static string BjZ() =>
            fek[6446] ?? fel(6446, 230785, 15);

        public static string Bjz() =>
            fek[6447] ?? fel(6447, 230800, 15);

        /// <summary>
        /// The prefix changes to BK while the arithmetic continues: Bjz's 230800 + 15 gives 230815
        /// here.
        /// </summary>
        public static string BKA() =>
            fek[6448] ?? fel(6448, 230815, 10);

        public static string BKa() =>
            fek[6449] ?? fel(6449, 230825, 5);

        public static string BKB() =>
            fek[6450] ?? fel(6450, 230830, 4);

        public static string BKb() =>
            fek[6451] ?? fel(6451, 230834, 5);

        public static string BKC() =>
            fek[6452] ?? fel(6452, 230839, 7);

        public static string BKc() =>
            fek[6453] ?? fel(6453, 230846, 5);

        public static string BKD() =>
            fek[6454] ?? fel(6454, 230851, 47);

        public static string BKd() =>
            fek[6455] ?? fel(6455, 230898, 4);

        public static string BKE() =>
            fek[6456] ?? fel(6456, 230902, 8);

        /// <summary>
        /// A count of 71 from 230910 covers up to 230980 inclusive, and BKF starts at 230981.
        /// </summary>
        public static string BKe() =>
            fek[6457] ?? fel(6457, 230910, 71);

        public static string BKF() =>
            fek[6458] ?? fel(6458, 230981, 46);

        public static string BKf() =>
            fek[6459] ?? fel(6459, 231027, 47);

        public static string BKG() =>
            fek[6460] ?? fel(6460, 231074, 23);

        public static string BKg() =>
            fek[6461] ?? fel(6461, 231097, 29);

        public static string BKH() =>
            fek[6462] ?? fel(6462, 231126, 28);

        public static string BKh() =>
            fek[6463] ?? fel(6463, 231154, 27);

        public static string BKI() =>
            fek[6464] ?? fel(6464, 231181, 31);

        public static string BKi() =>
            fek[6465] ?? fel(6465, 231212, 7);

        public static string BKJ() =>
            fek[6466] ?? fel(6466, 231219, 3);

        public static string BKj() =>
            fek[6467] ?? fel(6467, 231222, 10);

        public static string BKK() =>
            fek[6468] ?? fel(6468, 231232, 6);

        public static string BKk() =>
            fek[6469] ?? fel(6469, 231238, 6);

        public static string BKL() =>
            fek[6470] ?? fel(6470, 231244, 10);

        public static string BKl() =>
            fek[6471] ?? fel(6471, 231254, 7);

        public static string BKM() =>
            fek[6472] ?? fel(6472, 231261, 11);

        public static string BKm() =>
            fek[6473] ?? fel(6473, 231272, 4);

        /// <summary>
        /// 231276 + 38 = 231314, the start of BKn. Three fairly long counts follow in a row: 38, 34
        /// and 41.
        /// </summary>
        public static string BKN() =>
            fek[6474] ?? fel(6474, 231276, 38);

        public static string BKn() =>
            fek[6475] ?? fel(6475, 231314, 34);

        public static string BKO() =>
            fek[6476] ?? fel(6476, 231348, 41);

        public static string BKo() =>
            fek[6477] ?? fel(6477, 231389, 8);

        public static string BKP() =>
            fek[6478] ?? fel(6478, 231397, 9);

        public static string BKp() =>
            fek[6479] ?? fel(6479, 231406, 23);

        public static string BKQ() =>
            fek[6480] ?? fel(6480, 231429, 6);

        public static string BKq() =>
            fek[6481] ?? fel(6481, 231435, 7);

        /// <summary>
        /// 231442 + 48 = 231490 is BKr's start.
        /// </summary>
        public static string BKR() =>
            fek[6482] ?? fel(6482, 231442, 48);

        public static string BKr() =>
            fek[6483] ?? fel(6483, 231490, 5);

        public static string BKS() =>
            fek[6484] ?? fel(6484, 231495, 14);

        public static string BKs() =>
            fek[6485] ?? fel(6485, 231509, 11);

        public static string BKT() =>
            fek[6486] ?? fel(6486, 231520, 45);

        public static string BKt() =>
            fek[6487] ?? fel(6487, 231565, 34);

        /// <summary>
        /// A count of 59 from 231599 ends just before 231658, where BKu begins.
        /// </summary>
        public static string BKU() =>
            fek[6488] ?? fel(6488, 231599, 59);

        public static string BKu() =>
            fek[6489] ?? fel(6489, 231658, 12);

        public static string BKV() =>
            fek[6490] ?? fel(6490, 231670, 33);

        public static string BKv() =>
            fek[6491] ?? fel(6491, 231703, 32);

        public static string BKW() =>
            fek[6492] ?? fel(6492, 231735, 7);

        public static string BKw() =>
            fek[6493] ?? fel(6493, 231742, 7);

        public static string BKX() =>
            fek[6494] ?? fel(6494, 231749, 9);

        public static string BKx() =>
            fek[6495] ?? fel(6495, 231758, 7);

        public static string BKY() =>
            fek[6496] ?? fel(6496, 231765, 6);

        public static string BKy() =>
            fek[6497] ?? fel(6497, 231771, 10);

        public static string BKZ() =>
            fek[6498] ?? fel(6498, 231781, 10);

        public static string BKz() =>
            fek[6499] ?? fel(6499, 231791, 11);

        /// <summary>
        /// Slot 6500 is the 131st accessor, because 6500 − 6370 + 1 = 131. Its start 231802 is
        /// 231791 + 11 from BKz.
        /// </summary>
        public static string BkA() =>
            fek[6500] ?? fel(6500, 231802, 15);

        public static string Bka() =>
            fek[6501] ?? fel(6501, 231817, 10);

        public static string BkB() =>
            fek[6502] ?? fel(6502, 231827, 15);

        public static string Bkb() =>
            fek[6503] ?? fel(6503, 231842, 11);

        public static string BkC() =>
            fek[6504] ?? fel(6504, 231853, 9);

        public static string Bkc() =>
            fek[6505] ?? fel(6505, 231862, 10);

        public static string BkD() =>
            fek[6506] ?? fel(6506, 231872, 30);

        public static string Bkd() =>
            fek[6507] ?? fel(6507, 231902, 25);

        public static string BkE() =>
            fek[6508] ?? fel(6508, 231927, 10);

        /// <summary>
        /// A count of 86 is the largest in this file. 231937 + 86 = 232023, which is BkF's start.
        /// </summary>
        public static string Bke() =>
            fek[6509] ?? fel(6509, 231937, 86);

        public static string BkF() =>
            fek[6510] ?? fel(6510, 232023, 20);

        public static string Bkf() =>
            fek[6511] ?? fel(6511, 232043, 21);

        public static string BkG() =>
            fek[6512] ?? fel(6512, 232064, 9);

        public static string Bkg() =>
            fek[6513] ?? fel(6513, 232073, 18);

        public static string BkH() =>
            fek[6514] ?? fel(6514, 232091, 7);

        public static string Bkh() =>
            fek[6515] ?? fel(6515, 232098, 3);

        public static string BkI() =>
            fek[6516] ?? fel(6516, 232101, 11);

        public static string Bki() =>
            fek[6517] ?? fel(6517, 232112, 12);

        public static string BkJ() =>
            fek[6518] ?? fel(6518, 232124, 12);

        public static string Bkj() =>
            fek[6519] ?? fel(6519, 232136, 5);

        public static string BkK() =>
            fek[6520] ?? fel(6520, 232141, 14);

        public static string Bkk() =>
            fek[6521] ?? fel(6521, 232155, 13);

        public static string BkL() =>
            fek[6522] ?? fel(6522, 232168, 20);

        public static string Bkl() =>
            fek[6523] ?? fel(6523, 232188, 19);

        public static string BkM() =>
            fek[6524] ?? fel(6524, 232207, 20);

        public static string Bkm() =>
            fek[6525] ?? fel(6525, 232227, 9);

        public static string BkN() =>
            fek[6526] ?? fel(6526, 232236, 2);

        public static string Bkn() =>
            fek[6527] ?? fel(6527, 232238, 8);

        public static string BkO() =>
            fek[6528] ?? fel(6528, 232246, 21);

        public static string Bko() =>
            fek[6529] ?? fel(6529, 232267, 9);

        public static string BkP() =>
            fek[6530] ?? fel(6530, 232276, 8);

        public static string Bkp() =>
            fek[6531] ?? fel(6531, 232284, 5);

        public static string BkQ() =>
            fek[6532] ?? fel(6532, 232289, 6);

        public static string Bkq() =>
            fek[6533] ?? fel(6533, 232295, 5);

        public static string BkR() =>
            fek[6534] ?? fel(6534, 232300, 5);

        public static string Bkr() =>
            fek[6535] ?? fel(6535, 232305, 2);

        public static string BkS() =>
            fek[6536] ?? fel(6536, 232307, 5);

        public static string Bks() =>
            fek[6537] ?? fel(6537, 232312, 4);

        public static string BkT() =>
            fek[6538] ?? fel(6538, 232316, 3);

        /// <summary>
        /// Slots 6539 through 6544 each take a count of 2. Their starts therefore step by two, from
        /// 232319 to 232329, and Bkw then begins at 232331.
        /// </summary>
        public static string Bkt() =>
            fek[6539] ?? fel(6539, 232319, 2);

        public static string BkU() =>
            fek[6540] ?? fel(6540, 232321, 2);

        public static string Bku() =>
            fek[6541] ?? fel(6541, 232323, 2);

        public static string BkV() =>
            fek[6542] ?? fel(6542, 232325, 2);

        public static string Bkv() =>
            fek[6543] ?? fel(6543, 232327, 2);

        public static string BkW() =>
            fek[6544] ?? fel(6544, 232329, 2);

        public static string Bkw() =>
            fek[6545] ?? fel(6545, 232331, 11);

        public static string BkX() =>
            fek[6546] ?? fel(6546, 232342, 7);

        public static string Bkx() =>
            fek[6547] ?? fel(6547, 232349, 6);

        public static string BkY() =>
            fek[6548] ?? fel(6548, 232355, 6);

        public static string Bky() =>
            fek[6549] ?? fel(6549, 232361, 5);

        public static string BkZ() =>
            fek[6550] ?? fel(6550, 232366, 6);

        public static string Bkz() =>
            fek[6551] ?? fel(6551, 232372, 6);

        /// <summary>
        /// The BL prefix starts here. Bkz's 232372 + 6 gives 232378.
        /// </summary>
        public static string BLA() =>
            fek[6552] ?? fel(6552, 232378, 3);

        public static string BLa() =>
            fek[6553] ?? fel(6553, 232381, 4);

        public static string BLB() =>
            fek[6554] ?? fel(6554, 232385, 8);

        public static string BLb() =>
            fek[6555] ?? fel(6555, 232393, 32);

        public static string BLC() =>
            fek[6556] ?? fel(6556, 232425, 30);

        /// <summary>
        /// Slots 6557, 6558 and 6559 each use a count of 17, so their starts are 232455, 232472 and
        /// 232489, and BLE follows at 232506.
        /// </summary>
        public static string BLc() =>
            fek[6557] ?? fel(6557, 232455, 17);

        public static string BLD() =>
            fek[6558] ?? fel(6558, 232472, 17);

        public static string BLd() =>
            fek[6559] ?? fel(6559, 232489, 17);

        public static string BLE() =>
            fek[6560] ?? fel(6560, 232506, 9);

        public static string BLe() =>
            fek[6561] ?? fel(6561, 232515, 10);

        public static string BLF() =>
            fek[6562] ?? fel(6562, 232525, 12);

        public static string BLf() =>
            fek[6563] ?? fel(6563, 232537, 4);

        public static string BLG() =>
            fek[6564] ?? fel(6564, 232541, 3);

        public static string BLg() =>
            fek[6565] ?? fel(6565, 232544, 3);

        public static string BLH() =>
            fek[6566] ?? fel(6566, 232547, 18);

        public static string BLh() =>
            fek[6567] ?? fel(6567, 232565, 8);

        public static string BLI() =>
            fek[6568] ?? fel(6568, 232573, 10);

        public static string BLi() =>
            fek[6569] ?? fel(6569, 232583, 16);

        public static string BLJ() =>
            fek[6570] ?? fel(6570, 232599, 5);

        public static string BLj() =>
            fek[6571] ?? fel(6571, 232604, 5);

        public static string BLK() =>
            fek[6572] ?? fel(6572, 232609, 9);

        public static string BLk() =>
            fek[6573] ?? fel(6573, 232618, 13);

        public static string BLL() =>
            fek[6574] ?? fel(6574, 232631, 12);

        public static string BLl() =>
            fek[6575] ?? fel(6575, 232643, 6);

        public static string BLM() =>
            fek[6576] ?? fel(6576, 232649, 24);

        public static string BLm() =>
            fek[6577] ?? fel(6577, 232673, 25);

        public static string BLN() =>
            fek[6578] ?? fel(6578, 232698, 28);

        public static string BLn() =>
            fek[6579] ?? fel(6579, 232726, 27);

        public static string BLO() =>
            fek[6580] ?? fel(6580, 232753, 5);

        public static string BLo() =>
            fek[6581] ?? fel(6581, 232758, 17);

        public static string BLP() =>
            fek[6582] ?? fel(6582, 232775, 17);

        public static string BLp() =>
            fek[6583] ?? fel(6583, 232792, 8);

        public static string BLQ() =>
            fek[6584] ?? fel(6584, 232800, 2);

        /// <summary>
        /// A count of 82 from 232802 reaches 232884, the start of BLR.
        /// </summary>
        public static string BLq() =>
            fek[6585] ?? fel(6585, 232802, 82);

        public static string BLR() =>
            fek[6586] ?? fel(6586, 232884, 20);

        public static string BLr() =>
            fek[6587] ?? fel(6587, 232904, 20);

        public static string BLS() =>
            fek[6588] ?? fel(6588, 232924, 10);

        public static string BLs() =>
            fek[6589] ?? fel(6589, 232934, 38);

        /// <summary>
        /// 232972 + 81 = 233053 for BLt.
        /// </summary>
        public static string BLT() =>
            fek[6590] ?? fel(6590, 232972, 81);

        public static string BLt() =>
            fek[6591] ?? fel(6591, 233053, 10);

        public static string BLU() =>
            fek[6592] ?? fel(6592, 233063, 6);

        public static string BLu() =>
            fek[6593] ?? fel(6593, 233069, 11);

        public static string BLV() =>
            fek[6594] ?? fel(6594, 233080, 4);

        public static string BLv() =>
            fek[6595] ?? fel(6595, 233084, 5);

        public static string BLW() =>
            fek[6596] ?? fel(6596, 233089, 7);

        public static string BLw() =>
            fek[6597] ?? fel(6597, 233096, 8);

        public static string BLX() =>
            fek[6598] ?? fel(6598, 233104, 5);

        public static string BLx() =>
            fek[6599] ?? fel(6599, 233109, 5);

        public static string BLY() =>
            fek[6600] ?? fel(6600, 233114, 7);

        public static string BLy() =>
            fek[6601] ?? fel(6601, 233121, 7);

        public static string BLZ() =>
            fek[6602] ?? fel(6602, 233128, 8);

        public static string BLz() =>
            fek[6603] ?? fel(6603, 233136, 8);

        /// <summary>
        /// The Bl prefix begins here. BLz's 233136 + 8 gives 233144.
        /// </summary>
        public static string BlA() =>
            fek[6604] ?? fel(6604, 233144, 7);

        public static string Bla() =>
            fek[6605] ?? fel(6605, 233151, 7);

        public static string BlB() =>
            fek[6606] ?? fel(6606, 233158, 12);

        public static string Blb() =>
            fek[6607] ?? fel(6607, 233170, 17);

        public static string BlC() =>
            fek[6608] ?? fel(6608, 233187, 16);

        public static string Blc() =>
            fek[6609] ?? fel(6609, 233203, 12);

        public static string BlD() =>
            fek[6610] ?? fel(6610, 233215, 9);

        /// <summary>
        /// A count of 81 appears again: 233224 + 81 = 233305, BlE's start.
        /// </summary>
        public static string Bld() =>
            fek[6611] ?? fel(6611, 233224, 81);

        public static string BlE() =>
            fek[6612] ?? fel(6612, 233305, 3);

        public static string Ble() =>
            fek[6613] ?? fel(6613, 233308, 10);

        public static string BlF() =>
            fek[6614] ?? fel(6614, 233318, 5);

        public static string Blf() =>
            fek[6615] ?? fel(6615, 233323, 8);

        public static string BlG() =>
            fek[6616] ?? fel(6616, 233331, 19);

        public static string Blg() =>
            fek[6617] ?? fel(6617, 233350, 19);

        public static string BlH() =>
            fek[6618] ?? fel(6618, 233369, 24);

        public static string Blh() =>
            fek[6619] ?? fel(6619, 233393, 19);

        public static string BlI() =>
            fek[6620] ?? fel(6620, 233412, 18);

        public static string Bli() =>
            fek[6621] ?? fel(6621, 233430, 30);

        public static string BlJ() =>
            fek[6622] ?? fel(6622, 233460, 27);

        public static string Blj() =>
            fek[6623] ?? fel(6623, 233487, 19);

        public static string BlK() =>
            fek[6624] ?? fel(6624, 233506, 11);

        public static string Blk() =>
            fek[6625] ?? fel(6625, 233517, 13);

        public static string BlL() =>
            fek[6626] ?? fel(6626, 233530, 30);

        public static string Bll() =>
            fek[6627] ?? fel(6627, 233560, 25);

        /// <summary>
        /// Slots 6628 through 6632 each take a count of 12, with starts 233585, 233597, 233609,
        /// 233621 and 233633. Blo then starts at 233645 with a count of 9.
        /// </summary>
        public static string BlM() =>
            fek[6628] ?? fel(6628, 233585, 12);

        public static string Blm() =>
            fek[6629] ?? fel(6629, 233597, 12);

        public static string BlN() =>
            fek[6630] ?? fel(6630, 233609, 12);

        public static string Bln() =>
            fek[6631] ?? fel(6631, 233621, 12);

        public static string BlO() =>
            fek[6632] ?? fel(6632, 233633, 12);

        public static string Blo() =>
            fek[6633] ?? fel(6633, 233645, 9);

        public static string BlP() =>
            fek[6634] ?? fel(6634, 233654, 7);

        public static string Blp() =>
            fek[6635] ?? fel(6635, 233661, 6);

        public static string BlQ() =>
            fek[6636] ?? fel(6636, 233667, 6);

        public static string Blq() =>
            fek[6637] ?? fel(6637, 233673, 5);

        public static string BlR() =>
            fek[6638] ?? fel(6638, 233678, 6);

        public static string Blr() =>
            fek[6639] ?? fel(6639, 233684, 19);

        public static string BlS() =>
            fek[6640] ?? fel(6640, 233703, 9);

        public static string Bls() =>
            fek[6641] ?? fel(6641, 233712, 5);

        public static string BlT() =>
            fek[6642] ?? fel(6642, 233717, 8);

        /// <summary>
        /// Slots 6643 through 6647 each use a count of 11, starting at 233725, 233736, 233747,
        /// 233758 and 233769. BlW breaks that run with a count of 10 at 233780.
        /// </summary>
        public static string Blt() =>
            fek[6643] ?? fel(6643, 233725, 11);

        public static string BlU() =>
            fek[6644] ?? fel(6644, 233736, 11);

        public static string Blu() =>
            fek[6645] ?? fel(6645, 233747, 11);

        public static string BlV() =>
            fek[6646] ?? fel(6646, 233758, 11);

        public static string Blv() =>
            fek[6647] ?? fel(6647, 233769, 11);

        public static string BlW() =>
            fek[6648] ?? fel(6648, 233780, 10);

        public static string Blw() =>
            fek[6649] ?? fel(6649, 233790, 11);

        public static string BlX() =>
            fek[6650] ?? fel(6650, 233801, 11);

        public static string Blx() =>
            fek[6651] ?? fel(6651, 233812, 11);

        public static string BlY() =>
            fek[6652] ?? fel(6652, 233823, 11);

        public static string Bly() =>
            fek[6653] ?? fel(6653, 233834, 11);

        public static string BlZ() =>
            fek[6654] ?? fel(6654, 233845, 21);

        public static string Blz() =>
            fek[6655] ?? fel(6655, 233866, 10);

        /// <summary>
        /// The BM prefix begins here. Blz's 233866 + 10 gives 233876.
        /// </summary>
        public static string BMA() =>
            fek[6656] ?? fel(6656, 233876, 12);

        public static string BMa() =>
            fek[6657] ?? fel(6657, 233888, 17);

        public static string BMB() =>
            fek[6658] ?? fel(6658, 233905, 20);

        public static string BMb() =>
            fek[6659] ?? fel(6659, 233925, 22);

        public static string BMC() =>
            fek[6660] ?? fel(6660, 233947, 27);

        public static string BMc() =>
            fek[6661] ?? fel(6661, 233974, 16);

        public static string BMD() =>
            fek[6662] ?? fel(6662, 233990, 18);

        public static string BMd() =>
            fek[6663] ?? fel(6663, 234008, 23);

        public static string BME() =>
            fek[6664] ?? fel(6664, 234031, 6);

        public static string BMe() =>
            fek[6665] ?? fel(6665, 234037, 13);

        public static string BMF() =>
            fek[6666] ?? fel(6666, 234050, 20);

        public static string BMf() =>
            fek[6667] ?? fel(6667, 234070, 18);

        /// <summary>
        /// 234088 + 41 = 234129 is BMg's start.
        /// </summary>
        public static string BMG() =>
            fek[6668] ?? fel(6668, 234088, 41);

        public static string BMg() =>
            fek[6669] ?? fel(6669, 234129, 11);

        public static string BMH() =>
            fek[6670] ?? fel(6670, 234140, 29);

        public static string BMh() =>
            fek[6671] ?? fel(6671, 234169, 27);

        public static string BMI() =>
            fek[6672] ?? fel(6672, 234196, 26);

        public static string BMi() =>
            fek[6673] ?? fel(6673, 234222, 27);

        public static string BMJ() =>
            fek[6674] ?? fel(6674, 234249, 17);

        public static string BMj() =>
            fek[6675] ?? fel(6675, 234266, 20);

        public static string BMK() =>
            fek[6676] ?? fel(6676, 234286, 13);

        public static string BMk() =>
            fek[6677] ?? fel(6677, 234299, 14);

        public static string BML() =>
            fek[6678] ?? fel(6678, 234313, 34);

        public static string BMl() =>
            fek[6679] ?? fel(6679, 234347, 4);

        public static string BMM() =>
            fek[6680] ?? fel(6680, 234351, 13);

        public static string BMm() =>
            fek[6681] ?? fel(6681, 234364, 8);

        public static string BMN() =>
            fek[6682] ?? fel(6682, 234372, 11);

        public static string BMn() =>
            fek[6683] ?? fel(6683, 234383, 19);

        public static string BMO() =>
            fek[6684] ?? fel(6684, 234402, 19);

        public static string BMo() =>
            fek[6685] ?? fel(6685, 234421, 40);

        public static string BMP() =>
            fek[6686] ?? fel(6686, 234461, 5);

        public static string BMp() =>
            fek[6687] ?? fel(6687, 234466, 6);

        public static string BMQ() =>
            fek[6688] ?? fel(6688, 234472, 21);

        public static string BMq() =>
            fek[6689] ?? fel(6689, 234493, 32);

        /// <summary>
        /// A count of 41 from 234525 gives 234566 for BMr, whose count of 40 then leads to BMS at
        /// 234606.
        /// </summary>
        public static string BMR() =>
            fek[6690] ?? fel(6690, 234525, 41);

        public static string BMr() =>
            fek[6691] ?? fel(6691, 234566, 40);

        public static string BMS() =>
            fek[6692] ?? fel(6692, 234606, 20);

        /// <summary>
        /// 234626 + 40 = 234666, the start of BMT.
        /// </summary>
        public static string BMs() =>
            fek[6693] ?? fel(6693, 234626, 40);

        public static string BMT() =>
            fek[6694] ?? fel(6694, 234666, 29);

        public static string BMt() =>
            fek[6695] ?? fel(6695, 234695, 7);

        public static string BMU() =>
            fek[6696] ?? fel(6696, 234702, 12);

        public static string BMu() =>
            fek[6697] ?? fel(6697, 234714, 8);

        public static string BMV() =>
            fek[6698] ?? fel(6698, 234722, 6);

        public static string BMv() =>
            fek[6699] ?? fel(6699, 234728, 16);

        public static string BMW() =>
            fek[6700] ?? fel(6700, 234744, 25);

        public static string BMw() =>
            fek[6701] ?? fel(6701, 234769, 28);

        public static string BMX() =>
            fek[6702] ?? fel(6702, 234797, 9);

        public static string BMx() =>
            fek[6703] ?? fel(6703, 234806, 26);

        public static string BMY() =>
            fek[6704] ?? fel(6704, 234832, 7);

        public static string BMy() =>
            fek[6705] ?? fel(6705, 234839, 5);

        public static string BMZ() =>
            fek[6706] ?? fel(6706, 234844, 5);

        public static string BMz() =>
            fek[6707] ?? fel(6707, 234849, 4);

        public static string BmA() =>
            fek[6708] ?? fel(6708, 234853, 4);

        public static string Bma() =>
            fek[6709] ?? fel(6709, 234857, 7);

        public static string BmB() =>
            fek[6710] ?? fel(6710, 234864, 7);

        public static string Bmb() =>
            fek[6711] ?? fel(6711, 234871, 9);

        public static string BmC() =>
            fek[6712] ?? fel(6712, 234880, 6);

        public static string Bmc() =>
            fek[6713] ?? fel(6713, 234886, 3);

        /// <summary>
        /// This is the last slot here, 6714. Its span ends where 234889 + 4 = 234893, so 6714 −
        /// 6370 + 1 = 345 accessors cover 234893 − 229845 = 5048 positions in total. If fek is an
        /// array, it must hold at least 6715 elements, or this index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string BmD() =>
            fek[6714] ?? fel(6714, 234889, 4);
    }
}
