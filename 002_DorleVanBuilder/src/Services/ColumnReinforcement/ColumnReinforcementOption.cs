using System.Collections.Generic;

namespace DorleVan.Builder.Services.ColumnReinforcement
{
    /// <summary>
    /// ผลการคำนวณเสริมเหล็กของแต่ละตัวเลือก
    /// </summary>
    public sealed record ColumnReinforcementOption
    {
        /// <summary>ลำดับของตัวเลือก</summary>
        public int OptionNumber { get; init; }

        /// <summary>รหัสขนาดเหล็กหลัก</summary>
        public string MainBarSizeId { get; init; } = StringLookup.Resolve(ConstantTables.EmbeddedBlob48.Data48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        /// <summary>ชื่อแสดงของขนาดเหล็กหลัก</summary>
        public string MainBarDisplayName { get; init; } = StringLookup.Resolve(ConstantTables.EmbeddedBlob49.Data49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        /// <summary>เส้นผ่านศูนย์กลางเหล็กหลัก (มม.)</summary>
        public double MainBarDiameterMm { get; init; }

        /// <summary>พื้นที่หน้าตัดเหล็กหลัก (ตร.มม.)</summary>
        public double MainBarAreaMm2 { get; init; }

        /// <summary>จำนวนเหล็กหลักตามแนวกว้างของเสา</summary>
        public int BarsAlongWidth { get; init; }

        /// <summary>จำนวนเหล็กหลักตามแนวลึกของเสา</summary>
        public int BarsAlongDepth { get; init; }

        /// <summary>จำนวนเหล็กหลักทั้งหมดในเสา</summary>
        public int TotalBarCount { get; init; }

        /// <summary>หน้าตัดเหล็กเสริมที่ต้องการ (ตร.มม.)</summary>
        public double RequiredSteelAreaMm2 { get; init; }

        /// <summary>หน้าตัดเหล็กเสริมที่จัดไว้จริง (ตร.มม.)</summary>
        public double ProvidedSteelAreaMm2 { get; init; }

        /// <summary>เหล็กเกิน (ตร.มม.)</summary>
        public double SteelAreaExcessMm2 { get; init; }

        /// <summary>เปอร์เซ็นต์เหล็กเกิน</summary>
        public double SteelAreaExcessPercent { get; init; }

        /// <summary>อัตราส่วนเหล็กเสริมจริง</summary>
        public double ActualReinforcementRatio { get; init; }

        /// <summary>เสาหน้าตัดกลมหรือไม่</summary>
        public bool IsCircular { get; init; }

        /// <summary>เส้นผ่านศูนย์กลางเสา (มม.) — เฉพาะเสาหน้าตัดกลม</summary>
        public double CircularDiameterMm { get; init; }

        /// <summary>รัศมีวงจัดวางเหล็กหลัก (มม.) — เฉพาะเสาหน้าตัดกลม</summary>
        public double RingRadiusMm { get; init; }

        /// <summary>ตำแหน่งแกนเหล็กหลักตามความกว้าง (มม.)</summary>
        public IReadOnlyList<double> WidthDirectionBarCentersMm { get; init; } = System.Array.Empty<double>();

        /// <summary>ตำแหน่งแกนเหล็กหลักตามความลึก (มม.)</summary>
        public IReadOnlyList<double> DepthDirectionBarCentersMm { get; init; } = System.Array.Empty<double>();

        /// <summary>ระยะระหว่างแกนเหล็กตามความกว้าง (มม.)</summary>
        public double WidthCenterToCenterSpacingMm { get; init; }

        /// <summary>ระยะระหว่างแกนเหล็กตามความลึก (มม.)</summary>
        public double DepthCenterToCenterSpacingMm { get; init; }

        /// <summary>ระยะสุทธิระหว่างผิวเหล็ก ตามความกว้าง (มม.)</summary>
        public double WidthClearSpacingMm { get; init; }

        /// <summary>ระยะสุทธิระหว่างผิวเหล็ก ตามความลึก (มม.)</summary>
        public double DepthClearSpacingMm { get; init; }

        /// <summary>ผลการจัดเหล็กปลอกภายในตามแนวนอน</summary>
        public LinkLayout HorizontalInternalLinksResult { get; init; } = new();

        /// <summary>ผลการจัดเหล็กปลอกภายในตามแนวตั้ง</summary>
        public LinkLayout VerticalInternalLinksResult { get; init; } = new();

        /// <summary>จำนวนเหล็กปลอกภายในทั้งหมด</summary>
        public int TotalInternalLinkCount { get; init; }

        /// <summary>สถานะการตรวจสอบ</summary>
        public string ValidationStatus { get; init; } = StringLookup.Resolve(ConstantTables.EmbeddedBlob50.Data50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        /// <summary>ข้อความผลการตรวจสอบ</summary>
        public IReadOnlyList<string> ValidationMessages { get; init; } = System.Array.Empty<string>();
    }
}
