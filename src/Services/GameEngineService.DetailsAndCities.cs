using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    public partial class GameEngineService
    {
        /// <summary>
        /// Reads up to 48 bytes and keeps only the leading run of letters, spaces, hyphens,
        /// apostrophes and periods. The run stops at the first zero byte or any other byte, so
        /// "AB1CD" yields "AB". A result shorter than two characters, or a failed read, returns an
        /// empty string.
        /// </summary>
        private string ReadCleanAscii(IntPtr addr)
        {
            try
            {
                byte[]? bytes = Memory.ReadBytes(addr, 48);
                if (bytes == null || bytes.Length == 0) return string.Empty;

                int validLen = 0;
                for (int i = 0; i < bytes.Length && bytes[i] != 0; i++)
                {
                    byte b = bytes[i];
                    if ((b >= 65 && b <= 90) || // A-Z
                        (b >= 97 && b <= 122) || // a-z
                        b == 32 || // Space
                        b == 45 || // Hyphen
                        b == 39 || // Apostrophe
                        b == 46)   // Period
                    {
                        validLen++;
                    }
                    else
                    {
                        break;
                    }
                }

                // Require at least two valid characters
                return (validLen >= 2) ? Encoding.ASCII.GetString(bytes, 0, validLen).Trim() : string.Empty;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Returns the first badge that applies, checked in this order: penalties, injury list,
        /// injury flag, retired, transfer flags, squad state. Reordering the blocks changes which
        /// badge shows when several apply. A zero or non-canonical pointer, or any exception,
        /// returns an empty string.
        /// </summary>
        public string ResolveStatusBadge(IntPtr playerPtr)
        {
            try
            {
                if (playerPtr == IntPtr.Zero || !IsCanonicalPtr((ulong)playerPtr.ToInt64())) return string.Empty;

                // 1. PENALTIES
                ulong penaltyVecPtr = Memory.ReadU64(playerPtr + 248);
                // The offsets 80 and then 72 are tried only when the pointer at +248 is not
                // canonical.
                if (!IsCanonicalPtr(penaltyVecPtr))
                {
                    penaltyVecPtr = Memory.ReadU64(playerPtr + 80);
                    if (!IsCanonicalPtr(penaltyVecPtr)) penaltyVecPtr = Memory.ReadU64(playerPtr + 72);
                }

                if (IsCanonicalPtr(penaltyVecPtr))
                {
                    ulong pBase = Memory.ReadU64((IntPtr)penaltyVecPtr + 24);
                    ulong pEnd = Memory.ReadU64((IntPtr)penaltyVecPtr + 24 + 8);
                    // The span must be non-empty and at most 256 bytes, which is 32 eight-byte
                    // entries. Larger or inverted spans are skipped as implausible.
                    if (IsCanonicalPtr(pBase) && pEnd > pBase && (pEnd - pBase) <= 256)
                    {
                        for (ulong i = pBase; i < pEnd; i += 8)
                        {
                            ulong pen = Memory.ReadU64((IntPtr)i);
                            if (IsCanonicalPtr(pen))
                            {
                                short banWeeks = Memory.ReadS16((IntPtr)pen + 22);
                                byte penType = Memory.ReadU8((IntPtr)pen + 26);
                                sbyte penStep = unchecked((sbyte)Memory.ReadU8((IntPtr)pen + 28));
                                sbyte penMaxStep = unchecked((sbyte)Memory.ReadU8((IntPtr)pen + 29));

                                // A penalty is active if ban weeks are positive, or if its step is
                                // positive and exceeds its max step. Both steps are read as signed
                                // bytes, so a raw step of 200 reads as negative and does not
                                // count. For example, step 3 with max 2 is active.
                                if (banWeeks > 0 || (penStep > 0 && penMaxStep < penStep))
                                {
                                    // Types 0-2 give "Sus", 3-5 "Int", 6-8 "Ine" and any other
                                    // type "Ban". The first active entry in vector order decides.
                                    if (penType == 2 || penType == 0 || penType == 1) return "Sus";
                                    if (penType == 3 || penType == 4 || penType == 5) return "Int";
                                    if (penType == 6 || penType == 7 || penType == 8) return "Ine";
                                    return "Ban";
                                }
                            }
                        }
                    }

                    // Injuries
                    ulong injBase = Memory.ReadU64((IntPtr)penaltyVecPtr + 0);
                    ulong injEnd = Memory.ReadU64((IntPtr)penaltyVecPtr + 8);
                    if (IsCanonicalPtr(injBase) && injEnd > injBase && (injEnd - injBase) <= 256)
                    {
                        return "Inj";
                    }
                }

                // 2. DIRECT INJURY OVERRIDES
                byte injMaster = Memory.ReadU8(playerPtr + 22);
                // Only values 1 and 2 count. Any other value falls through to the retired check.
                if (injMaster == 1 || injMaster == 2) return "Inj";

                // 3. RETIRED
                IntPtr tailPtr = playerPtr + 648;
                // Bit 0 of the byte at +24 in the block at +648 marks the player as retired.
                if (IsCanonicalPtr((ulong)tailPtr.ToInt64()) && (Memory.ReadU8(tailPtr + 24) & 0x01) != 0) return "Ret";

                // 4. TRANSFERS & WATCHLIST
                ulong tP = Memory.ReadU64(playerPtr + 816);
                if (!IsCanonicalPtr(tP)) tP = Memory.ReadU64(playerPtr + 648 + 168);
                if (IsCanonicalPtr(tP))
                {
                    // Bit 0x08 is tested before 0x01, and 0x01 before 0x02. A byte with several
                    // bits set shows only the first match.
                    byte tf = Memory.ReadU8((IntPtr)tP + 87);
                    if ((tf & 0x08) != 0) return "Trm";
                    if ((tf & 0x01) != 0) return "Trn";
                    if ((tf & 0x02) != 0) return "Loa";
                    // The byte at +90 counts when its top bit is set, because it is read as a
                    // signed byte below zero.
                    if (unchecked((sbyte)Memory.ReadU8((IntPtr)tP + 90)) < 0) return "Unh";
                }

                // 5. UNHAPPY SQUAD STATE
                byte sqSt = Memory.ReadU8(playerPtr + 620);
                // Squad states 1 to 3 give "Unh". This is checked last, so any transfer badge wins
                // over it.
                if (sqSt >= 1 && sqSt <= 3) return "Unh";

                return string.Empty;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Values below 0x10000 are treated as no pointer, both for the contract at +304 and the
        /// club at +48. The name at +192 falls back to +200. An empty name or any exception also
        /// yields "Free Agent".
        /// </summary>
        public string ResolveClubName(IntPtr playerPtr)
        {
            try
            {
                ulong ptr = Memory.ReadU64(playerPtr + 304);
                if (ptr < 0x10000) return "Free Agent";
                ulong cPtr = Memory.ReadU64((IntPtr)(ptr + 48));
                if (cPtr < 0x10000) return "Free Agent";
                string name = Memory.ReadSubObjectString(cPtr + 192);
                if (string.IsNullOrEmpty(name)) name = Memory.ReadSubObjectString(cPtr + 200);
                return string.IsNullOrEmpty(name) ? "Free Agent" : name;
            }
            catch { return "Free Agent"; }
        }

        /// <summary>
        /// Reads 15 rating bytes from +336; index 1 is not used here. Returns a comma-joined label
        /// and the smallest weight among the groups added, used as a sort key. No natural position,
        /// or a failed read, gives ("-", 999). For example, DC and ST rated 14 or more give ("D
        /// (C), ST (C)", 20).
        /// </summary>
        private (string PosString, int SortWeight) ResolvePositions(IntPtr playerPtr)
        {
            try
            {
                byte[] posBytes = Memory.ReadBytes(playerPtr + 336, 15);
                if (posBytes == null || posBytes.Length < 15) return ("-", 999);

                // Arguments run right, left, centre and the letters come out in the order R, L, C.
                // Every caller passes the sides in that order.
                string FormatSides(bool s1, bool s2, bool s3)
                {
                    if (s1 && s2 && s3) return "RLC";
                    if (s1 && s2) return "RL";
                    if (s1 && s3) return "RC";
                    if (s2 && s3) return "LC";
                    if (s3) return "C";
                    if (s1) return "R";
                    if (s2) return "L";
                    return string.Empty;
                }

                byte gk = posBytes[0], dl = posBytes[2], dc = posBytes[3], dr = posBytes[4], dm = posBytes[5];
                byte ml = posBytes[6], mc = posBytes[7], mr = posBytes[8];
                byte aml = posBytes[9], amc = posBytes[10], amr = posBytes[11];
                byte st = posBytes[12], wbl = posBytes[13], wbr = posBytes[14];

                // Ratings of 14 and above count as a natural position
                bool B_GK = gk >= 14, B_DL = dl >= 14, B_DC = dc >= 14, B_DR = dr >= 14, B_DM = dm >= 14;
                bool B_ML = ml >= 14, B_MC = mc >= 14, B_MR = mr >= 14;
                bool B_AML = aml >= 14, B_AMC = amc >= 14, B_AMR = amr >= 14;
                bool B_ST = st >= 14, B_WBL = wbl >= 14, B_WBR = wbr >= 14;

                var positions = new List<string>();
                int minW = 999;

                if (B_GK)
                {
                    positions.Add("GK");
                    if (10 < minW) minW = 10;
                }

                // A flank means D on that side plus either WB or AM on the same side.
                bool leftFlank = B_DL && (B_WBL || B_AML);
                bool rightFlank = B_DR && (B_WBR || B_AMR);

                // The left flank is checked first, so it wins when both flanks qualify. The
                // combined label is used only when there is no central D, M or AM. ML or MR adds
                // the "M" part.
                if (leftFlank && B_AML && !B_DC && !B_MC && !B_AMC)
                {
                    string pos = B_ML ? "D/WB/M/AM (L)" : "D/WB/AM (L)";
                    positions.Add(pos);
                    if (48 < minW) minW = 48;
                }
                else if (rightFlank && B_AMR && !B_DC && !B_MC && !B_AMC)
                {
                    string pos = B_MR ? "D/WB/M/AM (R)" : "D/WB/AM (R)";
                    positions.Add(pos);
                    if (47 < minW) minW = 47;
                }
                else
                {
                    // Each side here needs both D and WB on that side.
                    bool rightD = B_DR && B_WBR;
                    bool leftD = B_DL && B_WBL;
                    if ((rightD || leftD) && !B_DC)
                    {
                        string pos = FormatSides(rightD, leftD, false);
                        positions.Add($"D/WB ({pos})");
                        // The weight is 26 when the right side qualifies, otherwise 30.
                        if (minW > (rightD ? 26 : 30)) minW = rightD ? 26 : 30;
                    }
                    else if (rightD && B_DC)
                    {
                        positions.Add("D/WB (R)");
                        if (26 < minW) minW = 26;
                    }
                    else
                    {
                        if (B_DC || B_DR || B_DL)
                        {
                            string sdStr = FormatSides(B_DR, B_DL, B_DC);
                            positions.Add($"D ({sdStr})");
                            // Only one weight applies, chosen in priority order: DC 20, then DR
                            // 25, then DL 30.
                            if (B_DC && minW > 20) minW = 20;
                            else if (B_DR && minW > 25) minW = 25;
                            else if (B_DL && minW > 30) minW = 30;
                        }

                        // The WB group is listed only when neither side has both D and WB.
                        if ((B_WBR || B_WBL) && !rightD && !leftD)
                        {
                            string wbStr = FormatSides(B_WBR, B_WBL, false);
                            positions.Add($"WB ({wbStr})");
                            if (35 < minW) minW = 35;
                        }
                    }
                }

                if (B_DM) { positions.Add("DM"); if (50 < minW) minW = 50; }

                // Each side needs both M and AM on that side to form a combined M/AM group.
                bool hasC = B_MC && B_AMC;
                bool hasR = B_MR && B_AMR;
                bool hasL = B_ML && B_AML;

                // Midfield groups are skipped entirely whenever leftFlank or rightFlank is true.
                if (!leftFlank && !rightFlank && (hasC || hasR || hasL))
                {
                    string sdStr = FormatSides(hasR, hasL, hasC);
                    positions.Add($"M/AM ({sdStr})");
                    if (65 < minW) minW = 65;
                }
                else if (!leftFlank && !rightFlank)
                {
                    // M and AM are listed separately here, with weights 60 and 80.
                    if (B_MC || B_MR || B_ML) { string sdStr = FormatSides(B_MR, B_ML, B_MC); positions.Add($"M ({sdStr})"); if (60 < minW) minW = 60; }
                    if (B_AMC || B_AMR || B_AML) { string sdStr = FormatSides(B_AMR, B_AML, B_AMC); positions.Add($"AM ({sdStr})"); if (80 < minW) minW = 80; }
                }

                if (B_ST) { positions.Add("ST (C)"); if (100 < minW) minW = 100; }

                return (positions.Count > 0 ? string.Join(", ", positions) : "-", minW);
            }
            catch { return ("-", 999); }
        }

        /// <summary>
        /// Fills names, birthplace, nationalities, feet, height, caps and goals. It returns quietly
        /// when detached, when the player is null, or when the base pointer is zero.
        /// </summary>
        public void HydratePlayerPersonalDetails(Player p)
        {
            if (!IsAttached || p == null || p.BasePointer == IntPtr.Zero) return;

            var basePtr = p.BasePointer;
            ulong vtbl = Memory.ReadU64(basePtr);

            int shift = 0;
            // When the object's first word equals ModuleBase + 0x4785308, the name and detail
            // fields sit 248 bytes further in.
            if (ModuleBase != IntPtr.Zero && vtbl == (ulong)(ModuleBase.ToInt64() + 0x4785308))
            {
                shift = 248;
            }

            // The birthplace, caps and goals are read from this sub-block, which already includes
            // the shift.
            var t = (IntPtr)(basePtr + 648 + shift);

            // An exception leaves the fields assigned so far and skips the rest.
            try
            {
                // The id at +8 is read without the shift.
                p.UniqueId = Memory.ReadU32(basePtr + 8);

                ulong firstNamePtr = Memory.ReadU64(basePtr + 728 + shift);
                ulong lastNamePtr = Memory.ReadU64(basePtr + 736 + shift);
                ulong commonNamePtr = Memory.ReadU64(basePtr + 712 + shift);

                p.FirstName = Memory.ReadSubObjectString(firstNamePtr);
                p.LastName = Memory.ReadSubObjectString(lastNamePtr);
                p.CommonName = Memory.ReadSubObjectString(commonNamePtr);

                // 1. Dynamic Birthplace / City of Birth Resolution
                try
                {
                    ulong geoPtrOffset = Memory.ReadU64(t + 128);
                    // Both pointers must fall between 0x10000 and 0x7FFFFFFFFFFF. If not,
                    // CityOfBirth is left unchanged.
                    if (geoPtrOffset >= 0x10000 && geoPtrOffset <= 0x7FFFFFFFFFFF)
                    {
                        ulong rawOffset = Memory.ReadU64((IntPtr)(geoPtrOffset + 24));
                        if (rawOffset >= 0x10000 && rawOffset <= 0x7FFFFFFFFFFF)
                        {
                            // The string is a 4-byte length followed by UTF-8 bytes. Lengths of 1
                            // to 64 are accepted; any other length leaves CityOfBirth unchanged.
                            uint strLen = Memory.ReadU32((IntPtr)rawOffset);
                            if (strLen > 0 && strLen <= 64)
                            {
                                byte[]? str32Buf = Memory.ReadBytes((IntPtr)rawOffset + 4, (int)strLen);
                                if (str32Buf != null && str32Buf.Length > 0)
                                {
                                    p.CityOfBirth = Encoding.UTF8.GetString(str32Buf).Trim();
                                }
                            }
                        }
                    }
                }
                catch { p.CityOfBirth = string.Empty; }

                // 2. Dynamic Nationality Resolution
                p.Nationalities = ResolveNationalities(basePtr);

                // 3. Foot Proficiency & Height
                byte rawLeft = Memory.ReadU8(basePtr + 375);
                byte rawRight = Memory.ReadU8(basePtr + 376);
                // The raw byte is divided by 5 and clamped to 1..20. For example, 100 gives 20, 73
                // gives 14, and 0 to 9 give 1.
                p.LeftFoot = (byte)Math.Clamp(rawLeft / 5, 1, 20);
                p.RightFoot = (byte)Math.Clamp(rawRight / 5, 1, 20);

                ushort h = Memory.ReadU16(basePtr + 558);
                // Heights outside 140..220 are stored as 0.
                p.Height = (h >= 140 && h <= 220) ? h : (ushort)0;

                // 4. National Team Lifetime Caps & Goals
                p.Caps = Memory.ReadU8((IntPtr)t + 308);
                p.Goals = Memory.ReadU8((IntPtr)t + 310);
            }
            catch { }
        }

        /// <summary>
        /// Reads each player's nationalities, badge, condition, price, squad number and transfer
        /// activity. Players with a zero base pointer are skipped.
        /// </summary>
        public void HydrateSquadDetails(IEnumerable<Player> squad)
        {
            if (!IsAttached || squad == null) return;

            foreach (var p in squad)
            {
                if (p.BasePointer == IntPtr.Zero) continue;
                var playerPtr = p.BasePointer;

                // 1. Dynamic Flag & Nationality Resolution
                p.Nationalities = ResolveNationalities(playerPtr);

                // 2. Status Inf Badges
                p.Inf = ResolveStatusBadge(playerPtr);

                // 3. Condition & Asking Price
                p.Condition = Memory.ReadU16(playerPtr + 600);
                uint offer = Memory.ReadU32(playerPtr + 564);
                // All bits set, or any value above 2,000,000,000, is stored as 0.
                p.AskingPrice = (offer == uint.MaxValue || offer > 2000000000) ? 0 : offer;

                // 4. Shirt numbers & transfer activity
                byte sqCand = 0;
                // Uses the player's stored StructShift instead of re-reading the first word of the
                // object.
                IntPtr baseStruct = playerPtr + 648 + p.StructShift;
                ulong pTfPtr = Memory.ReadU64(baseStruct + 168);
                ulong pTr = Memory.ReadU64(playerPtr + 816);

                uint activity = 0;
                // The block at +168 is tried first. The pointer at +816 only fills a squad number
                // or activity that is still zero. Squad numbers outside 1..99 are ignored.
                if (IsCanonicalPtr(pTfPtr))
                {
                    byte sqStr = Memory.ReadU8((IntPtr)pTfPtr + 93);
                    if (sqStr > 0 && sqStr <= 99) sqCand = sqStr;
                    activity = Memory.ReadU32((IntPtr)pTfPtr + 552);
                }
                if (IsCanonicalPtr(pTr))
                {
                    if (sqCand == 0)
                    {
                        byte sqStr = Memory.ReadU8((IntPtr)pTr + 93);
                        if (sqStr > 0 && sqStr <= 99) sqCand = sqStr;
                    }
                    if (activity == 0)
                    {
                        activity = Memory.ReadU32((IntPtr)pTr + 552);
                    }
                }

                p.SquadNumber = sqCand;
                // Activity above 10 is stored as 0.
                p.TransferActivity = (activity <= 10) ? activity : 0;
                p.IsDomesticRegistered = Relationships.IsPlayerRegisteredForDomestic((ulong)baseStruct.ToInt64());

                // Fills Position only when it is empty or "-", so an existing label is kept.
                if (string.IsNullOrEmpty(p.Position) || p.Position == "-") p.Position = p.ResolvePositionsString();
            }
        }

        /// <summary>
        /// Tries four nation pointers held by the club, then at most 256 list entries. Returns 0
        /// when detached or when no id matches. The first match wins.
        /// </summary>
        public ulong FindNationEntityPointer(uint targetNationId)
        {
            if (!IsAttached || Memory.ProcessHandle == IntPtr.Zero) return 0;

            // 1. Nation pointers held by the club
            var cb = GetClubBase();
            if (cb != IntPtr.Zero)
            {
                ulong[] offsets = { 216, 232, 240, 248 };
                foreach (var off in offsets)
                {
                    ulong nPtr = Memory.ReadU64(cb + (int)off);
                    // Addresses between 0x10000 and 0x7FFFFFFFFFFF are accepted as plausible
                    // pointers; anything else is skipped.
                    if (nPtr >= 0x10000 && nPtr <= 0x7FFFFFFFFFFF)
                    {
                        uint id = Memory.ReadU32((IntPtr)nPtr + 16); // Nation id
                        if (id == targetNationId) return nPtr;
                    }
                }
            }

            // 2. Fallback: Scan the entity list at 0x4E49678
            if (ModuleBase != IntPtr.Zero)
            {
                ulong listBegin = Memory.ReadU64(ModuleBase + 0x4E49678);
                ulong listEnd = Memory.ReadU64(ModuleBase + 0x4E49678 + 8);

                if (listBegin != 0 && listEnd > listBegin)
                {
                    // At most 256 entries are searched, which is 2048 bytes; later entries are
                    // never checked.
                    long maxCount = Math.Min(256, (long)(listEnd - listBegin) / 8);
                    byte[] arrBytes = Memory.ReadBytes((IntPtr)listBegin, (int)(maxCount * 8));
                    if (arrBytes != null)
                    {
                        for (int i = 0; i < maxCount; i++)
                        {
                            ulong ptr = BitConverter.ToUInt64(arrBytes, i * 8);
                            if (ptr >= 0x10000 && ptr <= 0x7FFFFFFFFFFF)
                            {
                                // Sibling block at +648, nation pointer at +104
                                nint sibPtr = (IntPtr)ptr + 648;
                                ulong geoPtr = Memory.ReadU64(sibPtr + 104);
                                if (geoPtr >= 0x10000 && geoPtr <= 0x7FFFFFFFFFFF)
                                {
                                    uint id = Memory.ReadU32((IntPtr)geoPtr + 16); // Nation id
                                    if (id == targetNationId) return geoPtr;
                                }
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Scans at most 512 entries of the same list, using the pointer at +128 of each +648
        /// block. Matches the id at either +12 or +16 and returns 0 if none match.
        /// </summary>
        public ulong FindCityEntityPointer(uint targetCityId)
        {
            if (!IsAttached || Memory.ProcessHandle == IntPtr.Zero || ModuleBase == IntPtr.Zero) return 0;

            ulong listBegin = Memory.ReadU64(ModuleBase + 0x4E49678);
            ulong listEnd = Memory.ReadU64(ModuleBase + 0x4E49678 + 8);

            if (listBegin != 0 && listEnd > listBegin)
            {
                long maxCount = Math.Min(512, (long)(listEnd - listBegin) / 8);
                byte[] arrBytes = Memory.ReadBytes((IntPtr)listBegin, (int)(maxCount * 8));
                if (arrBytes != null)
                {
                    for (int i = 0; i < maxCount; i++)
                    {
                        ulong ptr = BitConverter.ToUInt64(arrBytes, i * 8);
                        if (ptr >= 0x10000 && ptr <= 0x7FFFFFFFFFFF)
                        {
                            nint sibPtr = (IntPtr)ptr + 648;
                            ulong geoPtr = Memory.ReadU64(sibPtr + 128);
                            if (geoPtr >= 0x10000 && geoPtr <= 0x7FFFFFFFFFFF)
                            {
                                uint id1 = Memory.ReadU32((IntPtr)geoPtr + 12);
                                uint id2 = Memory.ReadU32((IntPtr)geoPtr + 16);
                                if (id1 == targetCityId || id2 == targetCityId) return geoPtr;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Decodes one 88-byte record. It returns null for an out-of-range pointer, when detached,
        /// or when the read fails. Name stays unset if the string pointer at +24 is implausible.
        /// </summary>
        public Models.City? ReadCity(ulong cityPtr)
        {
            if (cityPtr < 0x10000 || cityPtr > 0x7FFFFFFFFFFF) return null;
            if (!IsAttached || Memory.ProcessHandle == IntPtr.Zero) return null;

            byte[]? struct88 = Memory.ReadBytes((IntPtr)cityPtr, 88);
            if (struct88 == null) return null;

            var city = new Models.City
            {
                BasePointer = cityPtr,
                RowId = BitConverter.ToUInt32(struct88, 8),
                UniqueId = BitConverter.ToUInt32(struct88, 12),
                RandomId = BitConverter.ToUInt32(struct88, 16),
                Altitude = BitConverter.ToSingle(struct88, 68),
                Latitude = BitConverter.ToSingle(struct88, 72),
                Longitude = BitConverter.ToSingle(struct88, 76),
                InhabitantsRange = unchecked((sbyte)struct88[82]),
                Attraction = unchecked((sbyte)struct88[84])
            };

            ulong strObjPtr = Memory.ReadU64((IntPtr)(cityPtr + 24));
            if (strObjPtr >= 0x10000 && strObjPtr <= 0x7FFFFFFFFFFF)
            {
                city.Name = Memory.ReadSubObjectString(cityPtr + 24);
                if (string.IsNullOrEmpty(city.Name))
                {
                    byte[]? rawBytes = Memory.ReadBytes((IntPtr)strObjPtr, 64);
                    if (rawBytes != null)
                    {
                        int len = BitConverter.ToInt32(rawBytes, 0);
                        // Lengths of 1 to 50 are accepted. The fallback needs 4 + 50 = 54 bytes,
                        // which stays within the 64 read.
                        if (len > 0 && len <= 50)
                            city.Name = Encoding.UTF8.GetString(rawBytes, 4, len).Trim();
                    }
                }
            }

            return city;
        }

        /// <summary>
        /// Writes only altitude, inhabitants range, attraction and name; the ids and coordinates
        /// are left as they are. A blank name is not written. Returns false for an out-of-range
        /// pointer or when detached.
        /// </summary>
        public bool SaveCity(Models.City city)
        {
            if (city == null || city.BasePointer < 0x10000 || city.BasePointer > 0x7FFFFFFFFFFF) return false;
            if (!IsAttached || Memory.ProcessHandle == IntPtr.Zero) return false;

            nint p = (IntPtr)city.BasePointer;
            Memory.WriteFloat(p + 68, city.Altitude);
            // The unchecked cast keeps the bit pattern, so -1 is stored as 0xFF.
            Memory.WriteU8(p + 82, unchecked((byte)city.InhabitantsRange));
            Memory.WriteU8(p + 84, unchecked((byte)city.Attraction));

            if (!string.IsNullOrWhiteSpace(city.Name))
            {
                Memory.WriteSubObjectString(city.BasePointer + 24, city.Name);
            }

            return true;
        }

        /// <summary>
        /// Collects seed records from three lists, keeping only those whose first word is the
        /// geography vtable address. It then grows the set through neighbours and fixed deltas,
        /// reads every record in parallel, drops nameless ones and sorts by name. An exception
        /// before the final loop returns an empty list.
        /// </summary>
        public List<Models.City> GetAllKnownCities()
        {
            var cities = new List<Models.City>();
            var seenPtrs = new HashSet<ulong>();

            if (!IsAttached || Memory.ProcessHandle == IntPtr.Zero || ModuleBase == IntPtr.Zero) return cities;

            try
            {
                ulong expectedGeoVtbl = (ulong)(ModuleBase.ToInt64() + 0x45B8698);
                ulong expectedNatVtbl = (ulong)(ModuleBase.ToInt64() + 0x45C03F8);

                var potentialCityPtrs = new HashSet<ulong>();

                // 1. Scan the entity list at 0x4E49678
                ulong listBegin1 = Memory.ReadU64(ModuleBase + 0x4E49678);
                ulong listEnd1 = Memory.ReadU64(ModuleBase + 0x4E49678 + 8);
                if (listBegin1 >= 0x10000 && listEnd1 > listBegin1)
                {
                    // At most 35000 entries are read here, and 30000 for the second list.
                    int count = (int)Math.Min(35000, (long)(listEnd1 - listBegin1) / 8);
                    byte[]? arrBytes = Memory.ReadBytes((IntPtr)listBegin1, count * 8);
                    if (arrBytes != null)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            ulong ptr = BitConverter.ToUInt64(arrBytes, i * 8);
                            if (ptr >= 0x10000 && ptr <= 0x7FFFFFFFFFFF)
                            {
                                ulong sibPtr = Memory.ReadU64((IntPtr)ptr + 648 + 128);
                                if (sibPtr >= 0x10000 && sibPtr <= 0x7FFFFFFFFFFF)
                                {
                                    if (Memory.ReadU64((IntPtr)sibPtr) == expectedGeoVtbl) potentialCityPtrs.Add(sibPtr);
                                }
                            }
                        }
                    }
                }

                // 2. Scan the list at 0x4E49830 and its geography and nation pointers
                ulong pListBegin = Memory.ReadU64(ModuleBase + 0x4E49830);
                ulong pListEnd = Memory.ReadU64(ModuleBase + 0x4E49830 + 8);
                if (pListBegin >= 0x10000 && pListEnd > pListBegin)
                {
                    int pCount = (int)Math.Min(30000, (long)(pListEnd - pListBegin) / 8);
                    byte[]? pArr = Memory.ReadBytes((IntPtr)pListBegin, pCount * 8);
                    if (pArr != null)
                    {
                        for (int i = 0; i < pCount; i++)
                        {
                            ulong pPtr = BitConverter.ToUInt64(pArr, i * 8);
                            if (pPtr >= 0x10000 && pPtr <= 0x7FFFFFFFFFFF)
                            {
                                ulong clGeo = Memory.ReadU64((IntPtr)pPtr + 248);
                                if (clGeo >= 0x10000 && clGeo <= 0x7FFFFFFFFFFF)
                                {
                                    if (Memory.ReadU64((IntPtr)clGeo) == expectedGeoVtbl) potentialCityPtrs.Add(clGeo);
                                }

                                // Chain: +24, then its first word, then +120, which must carry the
                                // nation vtable, then +96, which must carry the geography vtable.
                                ulong nationParentPtr = Memory.ReadU64((IntPtr)pPtr + 24);
                                if (nationParentPtr >= 0x10000 && nationParentPtr <= 0x7FFFFFFFFFFF)
                                {
                                    ulong sObjPtr = Memory.ReadU64((IntPtr)nationParentPtr);
                                    if (sObjPtr >= 0x10000 && sObjPtr <= 0x7FFFFFFFFFFF)
                                    {
                                        ulong nVtblPtrGeo = Memory.ReadU64((IntPtr)sObjPtr + 120);
                                        if (nVtblPtrGeo >= 0x10000 && nVtblPtrGeo <= 0x7FFFFFFFFFFF)
                                        {
                                            if (Memory.ReadU64((IntPtr)nVtblPtrGeo) == expectedNatVtbl)
                                            {
                                                ulong sibGeoPtr = Memory.ReadU64((IntPtr)nVtblPtrGeo + 96);
                                                if (sibGeoPtr >= 0x10000 && sibGeoPtr <= 0x7FFFFFFFFFFF)
                                                {
                                                    if (Memory.ReadU64((IntPtr)sibGeoPtr) == expectedGeoVtbl) potentialCityPtrs.Add(sibGeoPtr);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // 3. Scan the entity list at 0x4E496C0
                ulong listBegin2 = Memory.ReadU64(ModuleBase + 0x4E496C0);
                ulong listEnd2 = Memory.ReadU64(ModuleBase + 0x4E496C0 + 8);
                if (listBegin2 >= 0x10000 && listEnd2 > listBegin2)
                {
                    int count2 = (int)Math.Min(35000, (long)(listEnd2 - listBegin2) / 8);
                    byte[]? arrBytes2 = Memory.ReadBytes((IntPtr)listBegin2, count2 * 8);
                    if (arrBytes2 != null)
                    {
                        for (int i = 0; i < count2; i++)
                        {
                            ulong ptr2 = BitConverter.ToUInt64(arrBytes2, i * 8);
                            if (ptr2 >= 0x10000 && ptr2 <= 0x7FFFFFFFFFFF)
                            {
                                ulong geoPtr2 = Memory.ReadU64((IntPtr)(ptr2 + 128));
                                if (geoPtr2 >= 0x10000 && geoPtr2 <= 0x7FFFFFFFFFFF)
                                {
                                    if (Memory.ReadU64((IntPtr)geoPtr2) == expectedGeoVtbl) potentialCityPtrs.Add(geoPtr2);
                                }
                            }
                        }
                    }
                }

                // Walk neighbouring 88-byte geography structs
                var alignedPtrs = new HashSet<ulong>(potentialCityPtrs);
                // Walks backwards and then forwards in 88-byte steps, the record size ReadCity
                // reads. Each walk stops at the first word that is not the geography vtable, or at
                // an address already in the set.
                foreach (var p in potentialCityPtrs)
                {
                    ulong curr = p;
                    while (true)
                    {
                        ulong prev = curr - 88;
                        if (Memory.ReadU64((IntPtr)prev) != expectedGeoVtbl || !alignedPtrs.Add(prev)) break;
                        curr = prev;
                    }
                    curr = p;
                    while (true)
                    {
                        ulong next = curr + 88;
                        if (Memory.ReadU64((IntPtr)next) != expectedGeoVtbl || !alignedPtrs.Add(next)) break;
                        curr = next;
                    }
                }

                // Follow known relative offsets between geography blocks
                long[] relativeOffsets = { -45072, 45072, -45056, 45056, -45088, 45088, -44896, 44896, -44960, 44960, -44816, 44816, -20576, 20576, -20464, 20464 };
                bool changed = true;
                // Repeats until a full pass adds nothing. The loop ends because the set only
                // grows. Each new hit is walked by 88 in both directions. The set is copied to a
                // list first because a HashSet cannot change while it is enumerated.
                while (changed)
                {
                    changed = false;
                    var currentPtrs = alignedPtrs.ToList();
                    foreach (var p in currentPtrs)
                    {
                        foreach (var delta in relativeOffsets)
                        {
                            ulong sibPtr = (ulong)((long)p + delta);
                            if (Memory.ReadU64((IntPtr)sibPtr) == expectedGeoVtbl)
                            {
                                if (alignedPtrs.Add(sibPtr))
                                {
                                    changed = true;
                                    ulong curr = sibPtr;
                                    while (true)
                                    {
                                        ulong prev = curr - 88;
                                        if (Memory.ReadU64((IntPtr)prev) != expectedGeoVtbl || !alignedPtrs.Add(prev)) break;
                                        curr = prev;
                                    }
                                    curr = sibPtr;
                                    while (true)
                                    {
                                        ulong next = curr + 88;
                                        if (Memory.ReadU64((IntPtr)next) != expectedGeoVtbl || !alignedPtrs.Add(next)) break;
                                        curr = next;
                                    }
                                }
                            }
                        }
                    }
                }

                List<ulong> cityList = alignedPtrs.ToList();
                var dummyArr = new Models.City?[cityList.Count];
                // Each index writes only its own slot, so the array needs no locking.
                System.Threading.Tasks.Parallel.For(0, cityList.Count, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, idx =>
                {
                    dummyArr[idx] = ReadCity(cityList[idx]);
                });

                for (int i = 0; i < dummyArr.Length; i++)
                {
                    var city = dummyArr[i];
                    if (city != null && !string.IsNullOrWhiteSpace(city.Name))
                    {
                        if (seenPtrs.Add(city.BasePointer)) cities.Add(city);
                    }
                }

                // Sorted by name with the default string comparer.
                return cities.OrderBy(c => c.Name).ToList();
            }
            catch (Exception) { }
            return cities;
        }
        /// <summary>
        /// Runs on the thread pool. The club vector header sits 1920 bytes before the list pointer
        /// at +128, and the whole vector is read in one call with no cap. DbIndex and GameUid are
        /// cast from uint, so values above int.MaxValue turn negative. The name follows the same
        /// +192 then +200 fallback as ResolveClubName.
        /// </summary>
        public async Task<List<EntityHeader>> LoadClubsAsync(IntPtr dbtRecordAddress)
        {
            return await Task.Run(() =>
            {
                var clubs = new List<EntityHeader>();
                if (!IsAttached || dbtRecordAddress == IntPtr.Zero) return clubs;
                ulong listPtr = Memory.ReadU64(dbtRecordAddress + 128);
                if (listPtr < 0x10000) return clubs;
                nint bVec = (nint)listPtr - 1920;
                ulong vBase = Memory.ReadU64((IntPtr)bVec);
                ulong vEnd = Memory.ReadU64((IntPtr)bVec + 8);
                if (vBase < 0x10000 || vEnd <= vBase) return clubs;
                long bytes = (long)(vEnd - vBase);
                // The count is rounded down, so trailing bytes that do not make a full pointer are
                // ignored.
                int cnt = (int)(bytes / 8);
                byte[]? arrBytes = Memory.ReadBytes((IntPtr)vBase, (int)bytes);
                if (arrBytes == null) return clubs;
                for (int i = 0; i < cnt; i++)
                {
                    ulong ptr = BitConverter.ToUInt64(arrBytes, i * 8);
                    if (ptr >= 0x10000 && ptr <= 0x7FFFFFFFFFFF)
                    {
                        var p = (IntPtr)ptr;
                        int st = (int)Memory.ReadU32(p + 8);
                        int gu = (int)Memory.ReadU32(p + 12);
                        string n = Memory.ReadSubObjectString(ptr + 192);
                        if (string.IsNullOrEmpty(n)) n = Memory.ReadSubObjectString(ptr + 200);
                        clubs.Add(new EntityHeader { DbIndex = st, GameUid = gu, Name = n, MemoryAddress = p });
                    }
                }
                return clubs;
            });
        }

        /// <summary>
        /// Same layout as clubs, but the vector header sits 192 bytes before the list pointer and
        /// no name is read.
        /// </summary>
        public async Task<List<EntityHeader>> LoadStadiumsAsync(IntPtr dbtRecordAddress)
        {
            return await Task.Run(() =>
            {
                var list = new List<EntityHeader>();
                if (!IsAttached || dbtRecordAddress == IntPtr.Zero) return list;
                ulong listPtr = Memory.ReadU64(dbtRecordAddress + 128);
                if (listPtr < 0x10000) return list;
                nint vBase = (nint)listPtr - 192;
                ulong vStart = Memory.ReadU64((IntPtr)vBase);
                ulong vEnd = Memory.ReadU64((IntPtr)vBase + 8);
                if (vStart < 0x10000 || vEnd <= vStart) return list;
                long bytes = (long)(vEnd - vStart);
                int cnt = (int)(bytes / 8);
                byte[]? arrBytes = Memory.ReadBytes((IntPtr)vStart, (int)bytes);
                if (arrBytes == null) return list;
                for (int i = 0; i < cnt; i++)
                {
                    ulong ptr = BitConverter.ToUInt64(arrBytes, i * 8);
                    if (ptr >= 0x10000 && ptr <= 0x7FFFFFFFFFFF)
                    {
                        var p = (IntPtr)ptr;
                        int st = (int)Memory.ReadU32(p + 8);
                        int gu = (int)Memory.ReadU32(p + 12);
                        list.Add(new EntityHeader { DbIndex = st, GameUid = gu, MemoryAddress = p });
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// Same layout as clubs, but the vector header sits 2432 bytes before the list pointer and
        /// no name is read.
        /// </summary>
        public async Task<List<EntityHeader>> LoadCompetitionsAsync(IntPtr dbtRecordAddress)
        {
            return await Task.Run(() =>
            {
                var list = new List<EntityHeader>();
                if (!IsAttached || dbtRecordAddress == IntPtr.Zero) return list;
                ulong listPtr = Memory.ReadU64(dbtRecordAddress + 128);
                if (listPtr < 0x10000) return list;
                nint vBase = (nint)listPtr - 2432;
                ulong vStart = Memory.ReadU64((IntPtr)vBase);
                ulong vEnd = Memory.ReadU64((IntPtr)vBase + 8);
                if (vStart < 0x10000 || vEnd <= vStart) return list;
                long bytes = (long)(vEnd - vStart);
                int cnt = (int)(bytes / 8);
                byte[]? arrBytes = Memory.ReadBytes((IntPtr)vStart, (int)bytes);
                if (arrBytes == null) return list;
                for (int i = 0; i < cnt; i++)
                {
                    ulong ptr = BitConverter.ToUInt64(arrBytes, i * 8);
                    if (ptr >= 0x10000 && ptr <= 0x7FFFFFFFFFFF)
                    {
                        var p = (IntPtr)ptr;
                        int st = (int)Memory.ReadU32(p + 8);
                        int gu = (int)Memory.ReadU32(p + 12);
                        list.Add(new EntityHeader { DbIndex = st, GameUid = gu, MemoryAddress = p });
                    }
                }
                return list;
            });
        }
    }
}
