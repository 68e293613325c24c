/*
 * Each public static accessor returns the string held in fek at its own index and calls fel only
 * when that slot is null; any non-null value is returned as it is. Indices rise by one per
 * accessor from 7405 to 7615, and fel receives the same index as its first argument. Each call's
 * second argument equals the previous call's second plus third arguments, so the number pairs tile
 * the span from 336882 to 340010 with no gap or overlap.
 */
namespace baa;

internal partial class bgq
{
	/// <summary>
	/// First accessor: slot 7405 and fel(7405, 336882, 28). 336882 + 28 = 336910, the second
	/// argument BTL passes next.
	/// </summary>
	public static string BTk()
	{
		return fek[7405] ?? fel(7405, 336882, 28);
	}
	/// <summary>
	/// BTL and BTl are separate methods because C# names are case-sensitive; BTL reads slot 7406
	/// and BTl reads slot 7407.
	/// </summary>
	public static string BTL()
	{
		return fek[7406] ?? fel(7406, 336910, 4);
	}
	public static string BTl()
	{
		return fek[7407] ?? fel(7407, 336914, 8);
	}
	public static string BTM()
	{
		return fek[7408] ?? fel(7408, 336922, 15);
	}
	/// <summary>
	/// Third argument 3 here: 336937 + 3 = 336940 starts BTN, so small values advance the second
	/// argument the same way large ones do.
	/// </summary>
	public static string BTm()
	{
		return fek[7409] ?? fel(7409, 336937, 3);
	}
	public static string BTN()
	{
		return fek[7410] ?? fel(7410, 336940, 23);
	}
	public static string BTn()
	{
		return fek[7411] ?? fel(7411, 336963, 25);
	}
	public static string BTO()
	{
		return fek[7412] ?? fel(7412, 336988, 3);
	}
	public static string BTo()
	{
		return fek[7413] ?? fel(7413, 336991, 30);
	}
	public static string BTP()
	{
		return fek[7414] ?? fel(7414, 337021, 11);
	}
	public static string BTp()
	{
		return fek[7415] ?? fel(7415, 337032, 23);
	}
	public static string BTQ()
	{
		return fek[7416] ?? fel(7416, 337055, 23);
	}
	public static string BTq()
	{
		return fek[7417] ?? fel(7417, 337078, 29);
	}
	/// <summary>
	/// Largest third argument in this span, 88: 337107 + 88 = 337195, which BTr passes as its
	/// second argument.
	/// </summary>
	public static string BTR()
	{
		return fek[7418] ?? fel(7418, 337107, 88);
	}
	public static string BTr()
	{
		return fek[7419] ?? fel(7419, 337195, 15);
	}
	/// <summary>
	/// fel(7420, 337210, 66). 337210 + 66 = 337276, matching BTs below.
	/// </summary>
	public static string BTS()
	{
		return fek[7420] ?? fel(7420, 337210, 66);
	}
	public static string BTs()
	{
		return fek[7421] ?? fel(7421, 337276, 17);
	}
	public static string BTT()
	{
		return fek[7422] ?? fel(7422, 337293, 3);
	}
	/// <summary>
	/// fel(7423, 337296, 42) is reached only while fek[7423] is null. 337296 + 42 = 337338, the
	/// second argument of BTU.
	/// </summary>
	public static string BTt()
	{
		return fek[7423] ?? fel(7423, 337296, 42);
	}
	public static string BTU()
	{
		return fek[7424] ?? fel(7424, 337338, 24);
	}
	public static string BTu()
	{
		return fek[7425] ?? fel(7425, 337362, 4);
	}
	public static string BTV()
	{
		return fek[7426] ?? fel(7426, 337366, 8);
	}
	public static string BTv()
	{
		return fek[7427] ?? fel(7427, 337374, 17);
	}
	/// <summary>
	/// BTW and BTw pass 48 and 58: 337391 + 48 = 337439, then + 58 = 337497 for BTX.
	/// </summary>
	public static string BTW()
	{
		return fek[7428] ?? fel(7428, 337391, 48);
	}
	public static string BTw()
	{
		return fek[7429] ?? fel(7429, 337439, 58);
	}
	public static string BTX()
	{
		return fek[7430] ?? fel(7430, 337497, 35);
	}
	public static string BTx()
	{
		return fek[7431] ?? fel(7431, 337532, 3);
	}
	public static string BTY()
	{
		return fek[7432] ?? fel(7432, 337535, 28);
	}
	/// <summary>
	/// Smallest third argument seen, 2, as in BTZ next: 337563 + 2 = 337565, and 337565 + 2 =
	/// 337567.
	/// </summary>
	public static string BTy()
	{
		return fek[7433] ?? fel(7433, 337563, 2);
	}
	public static string BTZ()
	{
		return fek[7434] ?? fel(7434, 337565, 2);
	}
	public static string BTz()
	{
		return fek[7435] ?? fel(7435, 337567, 9);
	}
	/// <summary>
	/// The Bt names continue the same index sequence: BTz used 7435, so BtA uses 7436.
	/// </summary>
	public static string BtA()
	{
		return fek[7436] ?? fel(7436, 337576, 7);
	}
	public static string Bta()
	{
		return fek[7437] ?? fel(7437, 337583, 3);
	}
	public static string BtB()
	{
		return fek[7438] ?? fel(7438, 337586, 22);
	}
	public static string Btb()
	{
		return fek[7439] ?? fel(7439, 337608, 24);
	}
	/// <summary>
	/// fel(7440, 337632, 32). 337632 + 32 = 337664 for Btc, which reads slot 7441.
	/// </summary>
	public static string BtC()
	{
		return fek[7440] ?? fel(7440, 337632, 32);
	}
	public static string Btc()
	{
		return fek[7441] ?? fel(7441, 337664, 26);
	}
	/// <summary>
	/// fel(7442, 337690, 48). 337690 + 48 = 337738 for Btd.
	/// </summary>
	public static string BtD()
	{
		return fek[7442] ?? fel(7442, 337690, 48);
	}
	public static string Btd()
	{
		return fek[7443] ?? fel(7443, 337738, 39);
	}
	public static string BtE()
	{
		return fek[7444] ?? fel(7444, 337777, 18);
	}
	public static string Bte()
	{
		return fek[7445] ?? fel(7445, 337795, 23);
	}
	public static string BtF()
	{
		return fek[7446] ?? fel(7446, 337818, 2);
	}
	public static string Btf()
	{
		return fek[7447] ?? fel(7447, 337820, 10);
	}
	public static string BtG()
	{
		return fek[7448] ?? fel(7448, 337830, 3);
	}
	public static string Btg()
	{
		return fek[7449] ?? fel(7449, 337833, 3);
	}
	/// <summary>
	/// BtH through BtJ are five accessors with third argument 23: 337836 + 5 × 23 = 337951, the
	/// second argument of Btj.
	/// </summary>
	public static string BtH()
	{
		return fek[7450] ?? fel(7450, 337836, 23);
	}
	public static string Bth()
	{
		return fek[7451] ?? fel(7451, 337859, 23);
	}
	public static string BtI()
	{
		return fek[7452] ?? fel(7452, 337882, 23);
	}
	public static string Bti()
	{
		return fek[7453] ?? fel(7453, 337905, 23);
	}
	public static string BtJ()
	{
		return fek[7454] ?? fel(7454, 337928, 23);
	}
	public static string Btj()
	{
		return fek[7455] ?? fel(7455, 337951, 2);
	}
	public static string BtK()
	{
		return fek[7456] ?? fel(7456, 337953, 8);
	}
	public static string Btk()
	{
		return fek[7457] ?? fel(7457, 337961, 9);
	}
	public static string BtL()
	{
		return fek[7458] ?? fel(7458, 337970, 4);
	}
	public static string Btl()
	{
		return fek[7459] ?? fel(7459, 337974, 7);
	}
	/// <summary>
	/// fel(7460, 337981, 19). 337981 + 19 = 338000 for Btm, which reads slot 7461.
	/// </summary>
	public static string BtM()
	{
		return fek[7460] ?? fel(7460, 337981, 19);
	}
	public static string Btm()
	{
		return fek[7461] ?? fel(7461, 338000, 11);
	}
	public static string BtN()
	{
		return fek[7462] ?? fel(7462, 338011, 4);
	}
	public static string Btn()
	{
		return fek[7463] ?? fel(7463, 338015, 3);
	}
	public static string BtO()
	{
		return fek[7464] ?? fel(7464, 338018, 4);
	}
	public static string Bto()
	{
		return fek[7465] ?? fel(7465, 338022, 16);
	}
	public static string BtP()
	{
		return fek[7466] ?? fel(7466, 338038, 12);
	}
	public static string Btp()
	{
		return fek[7467] ?? fel(7467, 338050, 2);
	}
	public static string BtQ()
	{
		return fek[7468] ?? fel(7468, 338052, 2);
	}
	public static string Btq()
	{
		return fek[7469] ?? fel(7469, 338054, 4);
	}
	public static string BtR()
	{
		return fek[7470] ?? fel(7470, 338058, 3);
	}
	public static string Btr()
	{
		return fek[7471] ?? fel(7471, 338061, 3);
	}
	/// <summary>
	/// Slot 7472: 338064 + 15 = 338079, where Bts begins.
	/// </summary>
	public static string BtS()
	{
		return fek[7472] ?? fel(7472, 338064, 15);
	}
	public static string Bts()
	{
		return fek[7473] ?? fel(7473, 338079, 25);
	}
	public static string BtT()
	{
		return fek[7474] ?? fel(7474, 338104, 21);
	}
	public static string Btt()
	{
		return fek[7475] ?? fel(7475, 338125, 12);
	}
	public static string BtU()
	{
		return fek[7476] ?? fel(7476, 338137, 12);
	}
	public static string Btu()
	{
		return fek[7477] ?? fel(7477, 338149, 5);
	}
	public static string BtV()
	{
		return fek[7478] ?? fel(7478, 338154, 3);
	}
	public static string Btv()
	{
		return fek[7479] ?? fel(7479, 338157, 10);
	}
	public static string BtW()
	{
		return fek[7480] ?? fel(7480, 338167, 10);
	}
	public static string Btw()
	{
		return fek[7481] ?? fel(7481, 338177, 4);
	}
	/// <summary>
	/// BtX, Btx and BtY each pass 4: 338181 + 3 × 4 = 338193, the second argument of Bty.
	/// </summary>
	public static string BtX()
	{
		return fek[7482] ?? fel(7482, 338181, 4);
	}
	public static string Btx()
	{
		return fek[7483] ?? fel(7483, 338185, 4);
	}
	public static string BtY()
	{
		return fek[7484] ?? fel(7484, 338189, 4);
	}
	public static string Bty()
	{
		return fek[7485] ?? fel(7485, 338193, 2);
	}
	public static string BtZ()
	{
		return fek[7486] ?? fel(7486, 338195, 4);
	}
	public static string Btz()
	{
		return fek[7487] ?? fel(7487, 338199, 4);
	}
	/// <summary>
	/// BUA opens the BU names at slot 7488, directly after Btz's 7487. 338203 + 2 = 338205 for BUa.
	/// </summary>
	public static string BUA()
	{
		return fek[7488] ?? fel(7488, 338203, 2);
	}
	public static string BUa()
	{
		return fek[7489] ?? fel(7489, 338205, 16);
	}
	public static string BUB()
	{
		return fek[7490] ?? fel(7490, 338221, 18);
	}
	public static string BUb()
	{
		return fek[7491] ?? fel(7491, 338239, 6);
	}
	public static string BUC()
	{
		return fek[7492] ?? fel(7492, 338245, 7);
	}
	public static string BUc()
	{
		return fek[7493] ?? fel(7493, 338252, 11);
	}
	/// <summary>
	/// BUD and BUd pass 35 and 36: 338263 + 35 = 338298, then 338298 + 36 = 338334 for BUE.
	/// </summary>
	public static string BUD()
	{
		return fek[7494] ?? fel(7494, 338263, 35);
	}
	public static string BUd()
	{
		return fek[7495] ?? fel(7495, 338298, 36);
	}
	/// <summary>
	/// Slot 7496: 338334 + 26 = 338360 for BUe.
	/// </summary>
	public static string BUE()
	{
		return fek[7496] ?? fel(7496, 338334, 26);
	}
	public static string BUe()
	{
		return fek[7497] ?? fel(7497, 338360, 8);
	}
	public static string BUF()
	{
		return fek[7498] ?? fel(7498, 338368, 24);
	}
	public static string BUf()
	{
		return fek[7499] ?? fel(7499, 338392, 13);
	}
	public static string BUG()
	{
		return fek[7500] ?? fel(7500, 338405, 12);
	}
	public static string BUg()
	{
		return fek[7501] ?? fel(7501, 338417, 18);
	}
	public static string BUH()
	{
		return fek[7502] ?? fel(7502, 338435, 9);
	}
	public static string BUh()
	{
		return fek[7503] ?? fel(7503, 338444, 10);
	}
	public static string BUI()
	{
		return fek[7504] ?? fel(7504, 338454, 21);
	}
	public static string BUi()
	{
		return fek[7505] ?? fel(7505, 338475, 22);
	}
	/// <summary>
	/// Slot 7506 with 7: 338497 + 7 = 338504 for BUj.
	/// </summary>
	public static string BUJ()
	{
		return fek[7506] ?? fel(7506, 338497, 7);
	}
	public static string BUj()
	{
		return fek[7507] ?? fel(7507, 338504, 4);
	}
	public static string BUK()
	{
		return fek[7508] ?? fel(7508, 338508, 5);
	}
	public static string BUk()
	{
		return fek[7509] ?? fel(7509, 338513, 17);
	}
	/// <summary>
	/// fel(7510, 338530, 27). 338530 + 27 = 338557, BUl's second argument.
	/// </summary>
	public static string BUL()
	{
		return fek[7510] ?? fel(7510, 338530, 27);
	}
	public static string BUl()
	{
		return fek[7511] ?? fel(7511, 338557, 10);
	}
	public static string BUM()
	{
		return fek[7512] ?? fel(7512, 338567, 10);
	}
	public static string BUm()
	{
		return fek[7513] ?? fel(7513, 338577, 9);
	}
	public static string BUN()
	{
		return fek[7514] ?? fel(7514, 338586, 8);
	}
	public static string BUn()
	{
		return fek[7515] ?? fel(7515, 338594, 6);
	}
	/// <summary>
	/// BUO through BUQ, slots 7516 to 7520, each pass 2: 338600 + 5 × 2 = 338610 for BUq.
	/// </summary>
	public static string BUO()
	{
		return fek[7516] ?? fel(7516, 338600, 2);
	}
	public static string BUo()
	{
		return fek[7517] ?? fel(7517, 338602, 2);
	}
	public static string BUP()
	{
		return fek[7518] ?? fel(7518, 338604, 2);
	}
	public static string BUp()
	{
		return fek[7519] ?? fel(7519, 338606, 2);
	}
	public static string BUQ()
	{
		return fek[7520] ?? fel(7520, 338608, 2);
	}
	public static string BUq()
	{
		return fek[7521] ?? fel(7521, 338610, 7);
	}
	public static string BUR()
	{
		return fek[7522] ?? fel(7522, 338617, 5);
	}
	/// <summary>
	/// Slot 7523 with 22: 338622 + 22 = 338644, where BUS continues.
	/// </summary>
	public static string BUr()
	{
		return fek[7523] ?? fel(7523, 338622, 22);
	}
	public static string BUS()
	{
		return fek[7524] ?? fel(7524, 338644, 15);
	}
	public static string BUs()
	{
		return fek[7525] ?? fel(7525, 338659, 8);
	}
	public static string BUT()
	{
		return fek[7526] ?? fel(7526, 338667, 11);
	}
	public static string BUt()
	{
		return fek[7527] ?? fel(7527, 338678, 10);
	}
	public static string BUU()
	{
		return fek[7528] ?? fel(7528, 338688, 5);
	}
	public static string BUu()
	{
		return fek[7529] ?? fel(7529, 338693, 12);
	}
	public static string BUV()
	{
		return fek[7530] ?? fel(7530, 338705, 8);
	}
	public static string BUv()
	{
		return fek[7531] ?? fel(7531, 338713, 16);
	}
	/// <summary>
	/// fel(7532, 338729, 12). 338729 + 12 = 338741 for BUw.
	/// </summary>
	public static string BUW()
	{
		return fek[7532] ?? fel(7532, 338729, 12);
	}
	public static string BUw()
	{
		return fek[7533] ?? fel(7533, 338741, 15);
	}
	public static string BUX()
	{
		return fek[7534] ?? fel(7534, 338756, 8);
	}
	public static string BUx()
	{
		return fek[7535] ?? fel(7535, 338764, 9);
	}
	public static string BUY()
	{
		return fek[7536] ?? fel(7536, 338773, 8);
	}
	public static string BUy()
	{
		return fek[7537] ?? fel(7537, 338781, 6);
	}
	public static string BUZ()
	{
		return fek[7538] ?? fel(7538, 338787, 8);
	}
	public static string BUz()
	{
		return fek[7539] ?? fel(7539, 338795, 14);
	}
	/// <summary>
	/// The Bu names follow BUz without a gap. BUz used 7539, and 338795 + 14 = 338809 is BuA's
	/// second argument.
	/// </summary>
	public static string BuA()
	{
		return fek[7540] ?? fel(7540, 338809, 19);
	}
	/// <summary>
	/// fel(7541, 338828, 32). 338828 + 32 = 338860 for BuB.
	/// </summary>
	public static string Bua()
	{
		return fek[7541] ?? fel(7541, 338828, 32);
	}
	public static string BuB()
	{
		return fek[7542] ?? fel(7542, 338860, 9);
	}
	public static string Bub()
	{
		return fek[7543] ?? fel(7543, 338869, 8);
	}
	public static string BuC()
	{
		return fek[7544] ?? fel(7544, 338877, 23);
	}
	public static string Buc()
	{
		return fek[7545] ?? fel(7545, 338900, 2);
	}
	public static string BuD()
	{
		return fek[7546] ?? fel(7546, 338902, 10);
	}
	public static string Bud()
	{
		return fek[7547] ?? fel(7547, 338912, 11);
	}
	public static string BuE()
	{
		return fek[7548] ?? fel(7548, 338923, 10);
	}
	public static string Bue()
	{
		return fek[7549] ?? fel(7549, 338933, 9);
	}
	/// <summary>
	/// BuF and Buf both pass 5: 338942 + 10 = 338952 for BuG.
	/// </summary>
	public static string BuF()
	{
		return fek[7550] ?? fel(7550, 338942, 5);
	}
	public static string Buf()
	{
		return fek[7551] ?? fel(7551, 338947, 5);
	}
	public static string BuG()
	{
		return fek[7552] ?? fel(7552, 338952, 12);
	}
	public static string Bug()
	{
		return fek[7553] ?? fel(7553, 338964, 16);
	}
	public static string BuH()
	{
		return fek[7554] ?? fel(7554, 338980, 17);
	}
	/// <summary>
	/// Slot 7555 with 2: 338997 + 2 = 338999. BuI and Bui then pass 3 each to reach 339005 for BuJ.
	/// </summary>
	public static string Buh()
	{
		return fek[7555] ?? fel(7555, 338997, 2);
	}
	public static string BuI()
	{
		return fek[7556] ?? fel(7556, 338999, 3);
	}
	public static string Bui()
	{
		return fek[7557] ?? fel(7557, 339002, 3);
	}
	public static string BuJ()
	{
		return fek[7558] ?? fel(7558, 339005, 4);
	}
	/// <summary>
	/// Buj and BuK pass 32 and 29: 339009 + 32 = 339041, then + 29 = 339070 for Buk.
	/// </summary>
	public static string Buj()
	{
		return fek[7559] ?? fel(7559, 339009, 32);
	}
	public static string BuK()
	{
		return fek[7560] ?? fel(7560, 339041, 29);
	}
	public static string Buk()
	{
		return fek[7561] ?? fel(7561, 339070, 16);
	}
	public static string BuL()
	{
		return fek[7562] ?? fel(7562, 339086, 6);
	}
	public static string Bul()
	{
		return fek[7563] ?? fel(7563, 339092, 9);
	}
	public static string BuM()
	{
		return fek[7564] ?? fel(7564, 339101, 8);
	}
	public static string Bum()
	{
		return fek[7565] ?? fel(7565, 339109, 7);
	}
	public static string BuN()
	{
		return fek[7566] ?? fel(7566, 339116, 5);
	}
	public static string Bun()
	{
		return fek[7567] ?? fel(7567, 339121, 10);
	}
	public static string BuO()
	{
		return fek[7568] ?? fel(7568, 339131, 8);
	}
	public static string Buo()
	{
		return fek[7569] ?? fel(7569, 339139, 6);
	}
	public static string BuP()
	{
		return fek[7570] ?? fel(7570, 339145, 9);
	}
	/// <summary>
	/// Bup, BuQ, Buq and BuR carry 61, 73, 50 and 50, summing to 234. 339154 + 234 = 339388, Bur's
	/// second argument.
	/// </summary>
	public static string Bup()
	{
		return fek[7571] ?? fel(7571, 339154, 61);
	}
	public static string BuQ()
	{
		return fek[7572] ?? fel(7572, 339215, 73);
	}
	public static string Buq()
	{
		return fek[7573] ?? fel(7573, 339288, 50);
	}
	public static string BuR()
	{
		return fek[7574] ?? fel(7574, 339338, 50);
	}
	public static string Bur()
	{
		return fek[7575] ?? fel(7575, 339388, 13);
	}
	public static string BuS()
	{
		return fek[7576] ?? fel(7576, 339401, 8);
	}
	public static string Bus()
	{
		return fek[7577] ?? fel(7577, 339409, 10);
	}
	/// <summary>
	/// fel(7578, 339419, 62). 339419 + 62 = 339481 for But.
	/// </summary>
	public static string BuT()
	{
		return fek[7578] ?? fel(7578, 339419, 62);
	}
	public static string But()
	{
		return fek[7579] ?? fel(7579, 339481, 9);
	}
	public static string BuU()
	{
		return fek[7580] ?? fel(7580, 339490, 5);
	}
	public static string Buu()
	{
		return fek[7581] ?? fel(7581, 339495, 8);
	}
	public static string BuV()
	{
		return fek[7582] ?? fel(7582, 339503, 15);
	}
	public static string Buv()
	{
		return fek[7583] ?? fel(7583, 339518, 6);
	}
	public static string BuW()
	{
		return fek[7584] ?? fel(7584, 339524, 6);
	}
	public static string Buw()
	{
		return fek[7585] ?? fel(7585, 339530, 9);
	}
	public static string BuX()
	{
		return fek[7586] ?? fel(7586, 339539, 7);
	}
	public static string Bux()
	{
		return fek[7587] ?? fel(7587, 339546, 11);
	}
	public static string BuY()
	{
		return fek[7588] ?? fel(7588, 339557, 5);
	}
	public static string Buy()
	{
		return fek[7589] ?? fel(7589, 339562, 9);
	}
	public static string BuZ()
	{
		return fek[7590] ?? fel(7590, 339571, 9);
	}
	public static string Buz()
	{
		return fek[7591] ?? fel(7591, 339580, 12);
	}
	/// <summary>
	/// BVA starts the BV names at slot 7592. 339592 + 12 = 339604 for BVa.
	/// </summary>
	public static string BVA()
	{
		return fek[7592] ?? fel(7592, 339592, 12);
	}
	public static string BVa()
	{
		return fek[7593] ?? fel(7593, 339604, 11);
	}
	public static string BVB()
	{
		return fek[7594] ?? fel(7594, 339615, 8);
	}
	public static string BVb()
	{
		return fek[7595] ?? fel(7595, 339623, 8);
	}
	public static string BVC()
	{
		return fek[7596] ?? fel(7596, 339631, 10);
	}
	public static string BVc()
	{
		return fek[7597] ?? fel(7597, 339641, 13);
	}
	/// <summary>
	/// fel(7598, 339654, 37). 339654 + 37 = 339691 for BVd.
	/// </summary>
	public static string BVD()
	{
		return fek[7598] ?? fel(7598, 339654, 37);
	}
	public static string BVd()
	{
		return fek[7599] ?? fel(7599, 339691, 14);
	}
	public static string BVE()
	{
		return fek[7600] ?? fel(7600, 339705, 10);
	}
	public static string BVe()
	{
		return fek[7601] ?? fel(7601, 339715, 15);
	}
	/// <summary>
	/// fel(7602, 339730, 22). 339730 + 22 = 339752 for BVf.
	/// </summary>
	public static string BVF()
	{
		return fek[7602] ?? fel(7602, 339730, 22);
	}
	public static string BVf()
	{
		return fek[7603] ?? fel(7603, 339752, 15);
	}
	public static string BVG()
	{
		return fek[7604] ?? fel(7604, 339767, 17);
	}
	public static string BVg()
	{
		return fek[7605] ?? fel(7605, 339784, 7);
	}
	public static string BVH()
	{
		return fek[7606] ?? fel(7606, 339791, 16);
	}
	/// <summary>
	/// Third argument 34: 339807 + 34 = 339841, where BVI begins.
	/// </summary>
	public static string BVh()
	{
		return fek[7607] ?? fel(7607, 339807, 34);
	}
	public static string BVI()
	{
		return fek[7608] ?? fel(7608, 339841, 22);
	}
	public static string BVi()
	{
		return fek[7609] ?? fel(7609, 339863, 13);
	}
	public static string BVJ()
	{
		return fek[7610] ?? fel(7610, 339876, 18);
	}
	public static string BVj()
	{
		return fek[7611] ?? fel(7611, 339894, 11);
	}
	public static string BVK()
	{
		return fek[7612] ?? fel(7612, 339905, 14);
	}
	/// <summary>
	/// Shares the value 73 with BuQ. 339919 + 73 = 339992 for BVL.
	/// </summary>
	public static string BVk()
	{
		return fek[7613] ?? fel(7613, 339919, 73);
	}
	public static string BVL()
	{
		return fek[7614] ?? fel(7614, 339992, 9);
	}
	/// <summary>
	/// Last accessor: slot 7615 and fel(7615, 340001, 9), whose second plus third arguments end the
	/// span at 340010.
	/// </summary>
	public static string BVl()
	{
		return fek[7615] ?? fel(7615, 340001, 9);
	}
}
