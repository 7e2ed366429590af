/*
 * Reads person names and staff role labels from the memory of the process behind a MemoryReader.
 * GetPersonName tries fixed offsets from a person pointer in a set order, and reads each one
 * through ReadFMNestedString. That method follows the field's pointer to a UTF-8 buffer that
 * begins with an int32 length, and takes one more pointer hop when the first length looks wrong.
 * At every level an empty string means nothing usable was found. ResolveStaffRole is a static
 * lookup that needs no memory access.
 */
using System;
using System.Text;

namespace FM26Studio.Core
{
    public class FMNameResolver
    {
        /// <summary>
        /// Every read goes through this reader. A failed read comes back as zero or null, and the
        /// checks below turn that into an empty string.
        /// </summary>
        private readonly MemoryReader _memory;

        public FMNameResolver(MemoryReader memory)
        {
            _memory = memory;
        }

        /// <summary>
        /// Dereferences an embedded FMNestedString at the given field address.
        /// </summary>
        public string ReadFMNestedString(long fieldAddress)
        {
            if (fieldAddress == 0) return string.Empty;
            
            // The field holds a pointer. ReadU64 yields 0 when the read fails, so an unreadable
            // field falls below the lower bound and returns empty.
            ulong ptrVal = _memory.ReadU64((nint)fieldAddress);
            if (ptrVal < 0x10000 || ptrVal > 0x7FFFFFFFFFFF) return string.Empty;

            ulong buffAddr = ptrVal;
            byte[]? lenBytes = _memory.ReadBytes((nint)buffAddr, 4);
            int len = (lenBytes != null && lenBytes.Length == 4) ? BitConverter.ToInt32(lenBytes, 0) : 0;

            // A length outside 1–128 means these bytes are not a length prefix. The same 8 bytes
            // at the pointer are then reread as a second pointer, and the length is tried again
            // there.
            if (len <= 0 || len > 128)
            {
                ulong ptrVal2 = _memory.ReadU64((nint)buffAddr);
                if (ptrVal2 >= 0x10000 && ptrVal2 <= 0x7FFFFFFFFFFF)
                {
                    buffAddr = ptrVal2;
                    lenBytes = _memory.ReadBytes((nint)buffAddr, 4);
                    len = (lenBytes != null && lenBytes.Length == 4) ? BitConverter.ToInt32(lenBytes, 0) : 0;
                }
            }

            // This returns empty if the length is still out of range, or if the second pointer was
            // rejected so the first bad length stands. Example: a length of 5 followed by the
            // bytes of "Smith" passes, and five bytes are read just after the prefix.
            if (len <= 0 || len > 128) return string.Empty;

            byte[]? data = _memory.ReadBytes((nint)(buffAddr + 4), len);
            if (data == null || data.Length == 0) return string.Empty;

            // Trailing NUL padding is cut before the whitespace trim, so text made only of
            // whitespace comes back empty.
            return Encoding.UTF8.GetString(data).TrimEnd('\0').Trim();
        }

        /// <summary>
        /// Both overloads lead into GetPersonName, so a zero pointer gives an empty string either
        /// way.
        /// </summary>
        public string ResolvePersonFullName(nint personPtr)
        {
            return GetPersonName(personPtr.ToInt64());
        }

        public string ResolvePersonFullName(ulong personPtr)
        {
            return GetPersonName((long)personPtr);
        }

        /// <summary>
        /// Resolves a person's name by checking several known name field blocks in turn.
        /// </summary>
        public string GetPersonName(long personPtrVal)
        {
            // The blocks are tried in the order 0x60, 0x160, 0x4B0. The first block that yields
            // any text wins, and the later blocks are never read.
            if (personPtrVal == 0) return string.Empty;

            // 1. Check 0x60
            string name = ReadFMNestedString(personPtrVal + 0x60);
            if (!string.IsNullOrWhiteSpace(name)) return name;

            // 2. Check 0x50/0x58
            string first = ReadFMNestedString(personPtrVal + 0x50);
            string last = ReadFMNestedString(personPtrVal + 0x58);
            // Within a block, the first and last names are joined with a space. If only one is
            // present, the surname is checked first. Example: first "A" and last "B" give "A B";
            // an empty first name with last "B" gives "B".
            if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(last)) return first + " " + last;
            if (!string.IsNullOrEmpty(last)) return last;
            if (!string.IsNullOrEmpty(first)) return first;

            // 3. Check 0x160 block
            long block = personPtrVal + 0x100 + 0x60; // = 0x160
            // This follows the same pattern as the first block: the full-name field first, then
            // the pair of fields 0x10 and 0x8 below it.
            name = ReadFMNestedString(block);
            if (!string.IsNullOrWhiteSpace(name)) return name;
            first = ReadFMNestedString(block - 0x10); // 0x150
            last = ReadFMNestedString(block - 0x8);  // 0x158

            if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(last)) return first + " " + last;
            if (!string.IsNullOrEmpty(last)) return last;
            if (!string.IsNullOrEmpty(first)) return first;

            // 4. Check 0x4B0 block
            long block2 = personPtrVal + 0x450 + 0x60; // = 0x4B0
            name = ReadFMNestedString(block2);
            if (!string.IsNullOrWhiteSpace(name)) return name;
            first = ReadFMNestedString(block2 - 0x10); // 0x4A0
            last = ReadFMNestedString(block2 - 0x8);  // 0x4A8

            if (!string.IsNullOrEmpty(first) && !string.IsNullOrEmpty(last)) return first + " " + last;
            if (!string.IsNullOrEmpty(last)) return last;
            if (!string.IsNullOrEmpty(first)) return first;

            // Callers get an empty string when the pointer is zero or when all four blocks come up
            // empty.
            return string.Empty;
        }

        /// <summary>
        /// Only the listed ids have names. Id 0 gives "-", and any other id falls through to a
        /// generic label that carries the number, e.g. 999 gives "Staff Role (999)".
        /// </summary>
        public static string ResolveStaffRole(ushort roleId)
        {
            return roleId switch
            {
                4 => "Chairman",
                6 => "Director",
                8 => "Chief Executive Officer",
                10 => "Director of Football",
                110 => "Vice-Chairman",
                1 => "Manager",
                20 => "Assistant Manager",
                2 => "Coach",
                16 => "First Team Coach",
                22 => "Under 18 Manager",
                24 => "Under 21 Manager",
                26 => "Fitness Coach",
                34 => "Goalkeeping Coach",
                60 => "Performance Analyst",
                62 => "Head Performance Analyst",
                64 => "Head of Youth Development",
                88 => "Technical Director",
                14 => "Scout",
                44 => "Chief Scout",
                56 => "Head of Recruitment",
                58 => "Recruitment Analyst",
                12 => "Physio",
                38 => "Head Physio",
                40 => "Head of Sports Science",
                48 => "Sports Scientist",
                50 => "Head of Medical Services",
                0 => "-",
                _ => $"Staff Role ({roleId})"
            };
        }
    }
}
