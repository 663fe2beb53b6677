/*
 * Matches rebar size IDs against a list of RebarSize entries, comparing them after trimming and
 * ignoring case. NormalizeBarId is the step every comparison goes through, so " db12 " and "DB12"
 * count as the same ID. The other helpers use it to check an ID for clashes, find a tie-capable
 * size, or pick a default ID in order of preference. Matches return the entry's stored BarId as
 * written, not its normalized form.
 */
using System;
using System.Collections.Generic;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.ColumnReinforcement
{
    /// <summary>
    /// ตัวช่วยจัดการรหัสขนาดเหล็กเสริมของเสา
    /// </summary>
    public static class ColumnRebarHelpers
    {
        /// <summary>ตัดช่องว่างหัวท้ายของรหัสเหล็ก</summary>
        public static string NormalizeBarId(string barId)
        {
            // A null ID is replaced by a resolved lookup value before trimming, so Trim is never
            // called on a null barId.
            return (barId ?? StringLookup.Resolve(ConstantTables.EmbeddedBlob56.Data56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)).Trim();
        }

        /// <summary>ตรวจว่าค่าว่างหรือมีแต่ช่องว่าง</summary>
        public static bool IsBlank(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>ตรวจว่ารหัสเหล็กไม่ซ้ำกับขนาดอื่นในรายการ (ไม่นับตัวที่กำลังแก้ไข)</summary>
        public static bool IsBarIdUnique(IEnumerable<RebarSize> sizes, string barId, RebarSize current)
        {
            var normalized = NormalizeBarId(barId);
            foreach (var size in sizes)
            {
                // The ReferenceEquals test skips only the entry being edited. A different object
                // with the same ID still counts as a clash.
                if (!ReferenceEquals(size, current) && NormalizeBarId(size.BarId).Equals(normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            // An empty list, or one holding only the current entry, counts as unique.
            return true;
        }

        /// <summary>หารหัสเหล็กที่ใช้เป็นเหล็กปลอกได้ตามรหัสที่ระบุ; คืน null ถ้าไม่พบ</summary>
        public static string FindTieBarId(IEnumerable<RebarSize> sizes, string barId)
        {
            // A blank request returns null before the scan, so it never matches entries with blank
            // IDs.
            if (IsBlank(barId))
            {
                return null;
            }

            var normalized = NormalizeBarId(barId);
            foreach (var size in sizes)
            {
                // The first matching entry wins, and its stored form is returned. A request for
                // "db9" can return " DB9".
                if (size.CanBeUsedAsTie && !IsBlank(size.BarId) && NormalizeBarId(size.BarId).Equals(normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return size.BarId;
                }
            }
            return null;
        }

        /// <summary>เลือกรหัสเหล็กเริ่มต้น: ตามที่เลือกไว้ก่อน, ถัดไปตามค่าสำรอง, ไม่เช่นนั้นใช้ขนาดแรกที่ใช้ได้</summary>
        public static string ChooseDefaultBarId(IEnumerable<RebarSize> sizes, string preferredBarId, string fallbackBarId)
        {
            var usable = new List<RebarSize>();
            foreach (var size in sizes)
            {
                // An entry is usable only if it has a non-blank ID and a positive diameter. The
                // preferred and fallback IDs are matched only against usable entries, so a
                // preferred size with zero diameter is passed over.
                if (size != null && !IsBlank(size.BarId) && size.BarDiameter > 0d)
                {
                    usable.Add(size);
                }
            }

            if (usable.Count == 0)
            {
                return null;
            }

            if (!IsBlank(preferredBarId))
            {
                var preferred = NormalizeBarId(preferredBarId);
                foreach (var size in usable)
                {
                    if (NormalizeBarId(size.BarId).Equals(preferred, StringComparison.OrdinalIgnoreCase))
                    {
                        return size.BarId;
                    }
                }
            }

            if (!IsBlank(fallbackBarId))
            {
                var fallback = NormalizeBarId(fallbackBarId);
                foreach (var size in usable)
                {
                    if (NormalizeBarId(size.BarId).Equals(fallback, StringComparison.OrdinalIgnoreCase))
                    {
                        return size.BarId;
                    }
                }
            }

            // With usable DB12 and DB16, preferred "RB6" and fallback "db16", the result is
            // "DB16". If both miss, it is "DB12", the first usable entry in input order.
            return usable[0].BarId;
        }
    }
}
