// Declarations of the ConstantTables members that the StringLookup.Resolve calls name.
// The text these tables held is hidden by the code and not part of the tree: each member is
// declared empty so that the callers compile; nothing here holds or decodes text.

internal sealed partial class ConstantTables
{
    internal partial struct Blob01
    {
        public static byte[] Bytes01;
    }

    internal struct Blob012
    {
        public static byte[] Data01 = [];
    }

    internal struct Blob022
    {
        public static byte[] Data02 = [];
    }

    internal struct Blob032
    {
        public static byte[] Data03 = [];
    }

    internal struct Blob042
    {
        public static byte[] Data04 = [];
    }

    internal struct Blob052
    {
        public static byte[] Data05 = [];
    }

    internal struct Blob072
    {
        public static byte[] Data07 = [];
    }

    internal struct Blob082
    {
        public static byte[] Data08 = [];
    }

    internal struct Blob092
    {
        public static byte[] Data09 = [];
    }

    internal struct Blob102
    {
        public static byte[] Data10 = [];
    }

    internal struct Blob112
    {
        public static byte[] Data11 = [];
    }

    internal struct Blob122
    {
        public static byte[] Data12 = [];
    }

    internal struct Blob132
    {
        public static byte[] Data13 = [];
    }

    internal struct Blob142
    {
        public static byte[] Data14 = [];
    }

    internal struct Blob152
    {
        public static byte[] Data15 = [];
    }

    internal struct Blob162
    {
        public static byte[] Data16 = [];
    }

    internal struct Blob172
    {
        public static byte[] Data17 = [];
    }

    internal struct Blob182
    {
        public static byte[] Data18 = [];
    }

    internal struct Blob202
    {
        public static byte[] Data20 = [];
    }

    internal struct Blob212
    {
        public static byte[] Data21 = [];
    }

    internal struct Blob222
    {
        public static byte[] Data22 = [];
    }

    internal struct Blob232
    {
        public static byte[] Data23 = [];
    }

    internal struct Blob242
    {
        public static byte[] Data24 = [];
    }

    internal struct Blob252
    {
        public static byte[] Data25 = [];
    }

    internal struct Blob262
    {
        public static byte[] Data26 = [];
    }

    internal struct Blob272
    {
        public static byte[] Data27 = [];
    }

    internal struct Blob312
    {
        public static byte[] Data31 = [];
    }

    internal struct Blob322
    {
        public static byte[] Data32 = [];
    }

    internal struct Blob332
    {
        public static byte[] Data33 = [];
    }

    internal struct Blob342
    {
        public static byte[] Data34 = [];
    }

    internal struct Blob352
    {
        public static byte[] Data35 = [];
    }

    internal struct Blob362
    {
        public static byte[] Data36 = [];
    }

    internal struct Blob372
    {
        public static byte[] Data37 = [];
    }

    internal struct Block8_01
    {
        public static byte[] Data8_01 = [];
        public static byte[] DefaultSuffix = [];
    }

    internal struct Block8_02
    {
        public static byte[] Data8_02 = [];
        public static byte[] PrimarySeparator = [];
    }

    internal struct Block16Slot01
    {
        public static byte[] Bytes01 = [];
    }

    internal struct Block16Slot02
    {
        public static byte[] Bytes02 = [];
    }

    internal struct Block16Slot03
    {
        public static byte[] Bytes03 = [];
    }

    internal struct Block16Slot04
    {
        public static byte[] Bytes04 = [];
    }

    internal struct Block16Slot05
    {
        public static byte[] Bytes05 = [];
    }

    internal struct Block16Slot06
    {
        public static byte[] Bytes06 = [];
    }

    internal struct Block16Slot07
    {
        public static byte[] Bytes07 = [];
    }

    internal struct Block16Slot09
    {
        public static byte[] Bytes09 = [];
    }

    internal struct Block16Slot12
    {
        public static byte[] Bytes12 = [];
    }

    internal struct Block16Slot14
    {
        public static byte[] Bytes14 = [];
    }

    internal struct Block16Slot15
    {
        public static byte[] Bytes15 = [];
    }

    internal struct Block16Slot17
    {
        public static byte[] Bytes17 = [];
    }

    internal struct Block16Slot18
    {
        public static byte[] Bytes18 = [];
    }

    internal struct Block16Slot19
    {
        public static byte[] Bytes19 = [];
    }

    internal struct Block16Slot20
    {
        public static byte[] Bytes20 = [];
    }

    internal struct Block16Slot21
    {
        public static byte[] Bytes21 = [];
    }

    internal struct Block16Slot22
    {
        public static byte[] Bytes22 = [];
    }

    internal struct Block16Slot23
    {
        public static byte[] Bytes23 = [];
    }

    internal struct Block16Slot24
    {
        public static byte[] Bytes24 = [];
    }

    internal struct Block16Slot25
    {
        public static byte[] Bytes25 = [];
    }

    internal struct Block16Slot27
    {
        public static byte[] Bytes27 = [];
    }

    internal struct Block16Slot29
    {
        public static byte[] Bytes29 = [];
    }

    internal struct Block16Slot30
    {
        public static byte[] Bytes30 = [];
    }

    internal struct Block16Slot32
    {
        public static byte[] Bytes32 = [];
    }

    internal struct Block16Slot34
    {
        public static byte[] Bytes34 = [];
    }

    internal struct Block16Slot35
    {
        public static byte[] Bytes35 = [];
    }

    internal struct Block16Slot37
    {
        public static byte[] Bytes37 = [];
    }

    internal struct Block16Slot38
    {
        public static byte[] Bytes38 = [];
    }

    internal struct Block16Slot39
    {
        public static byte[] Bytes39 = [];
    }

    internal struct Block16Slot40
    {
        public static byte[] Bytes40 = [];
    }

    internal struct Block16Slot41
    {
        public static byte[] Bytes41 = [];
    }

    internal struct Block16Slot42
    {
        public static byte[] Bytes42 = [];
    }

    internal struct Block16Slot43
    {
        public static byte[] Bytes43 = [];
    }

    internal struct Block16Slot44
    {
        public static byte[] Bytes44 = [];
    }

    internal struct Block16Slot46
    {
        public static byte[] Bytes46 = [];
    }

    internal struct Block16Slot48
    {
        public static byte[] Bytes48 = [];
    }

    internal struct Block16Slot49
    {
        public static byte[] Bytes49 = [];
    }

    internal struct Block16Slot51
    {
        public static byte[] Bytes51 = [];
    }

    internal struct Block16Slot54
    {
        public static byte[] Bytes54 = [];
    }

    internal struct Block16Slot55
    {
        public static byte[] Bytes55 = [];
    }

    internal struct Block16Slot57
    {
        public static byte[] Bytes57 = [];
    }

    internal struct Block16Slot59
    {
        public static byte[] Bytes59 = [];
    }

    internal struct Block16Slot60
    {
        public static byte[] Bytes60 = [];
    }

    internal struct Block16Slot61
    {
        public static byte[] Bytes61 = [];
    }

    internal struct Block16Slot63
    {
        public static byte[] Bytes63 = [];
    }

    internal struct Block16Slot64
    {
        public static byte[] Bytes64 = [];
    }

    internal struct Block16Slot66
    {
        public static byte[] Bytes66 = [];
    }

    internal struct Block16Slot67
    {
        public static byte[] Bytes67 = [];
    }

    internal struct Block16_03
    {
        public static byte[] Data16_03 = [];
    }

    internal struct Block16_44
    {
        public static byte[] Data16_44 = [];
    }

    internal struct Block16_45
    {
        public static byte[] Data16_45 = [];
    }

    internal struct Block16_46
    {
        public static byte[] Data16_46 = [];
    }

    internal struct Block16_47
    {
        public static byte[] Data16_47 = [];
    }

    internal struct Block16_48
    {
        public static byte[] Data16_48 = [];
    }

    internal struct Block16_49
    {
        public static byte[] Data16_49 = [];
    }

    internal struct Block16_50
    {
        public static byte[] Data16_50 = [];
    }

    internal struct Block16_51
    {
        public static byte[] Data16_51 = [];
    }

    internal struct Block16_52
    {
        public static byte[] Data16_52 = [];
    }

    internal struct Block16_53
    {
        public static byte[] Data16_53 = [];
    }

    internal struct Block16_54
    {
        public static byte[] Data16_54 = [];
    }

    internal struct Block16_55
    {
        public static byte[] Data16_55 = [];
    }

    internal struct Block16_56
    {
        public static byte[] Data16_56 = [];
    }

    internal struct Block16_57
    {
        public static byte[] Data16_57 = [];
    }

    internal struct Block16_58
    {
        public static byte[] Data16_58 = [];
    }

    internal struct Block16_59
    {
        public static byte[] Data16_59 = [];
    }

    internal struct Block16_60
    {
        public static byte[] Data16_60 = [];
    }

    internal struct Block16_67
    {
        public static byte[] Data16_67 = [];
    }

    internal struct Block16_68
    {
        public static byte[] Data16_68 = [];
    }

    internal struct Block16_71
    {
        public static byte[] Data16_71 = [];
    }

    internal struct Block16_72
    {
        public static byte[] Bytes01 = [];
    }

    internal struct Block32Slot08
    {
        public static byte[] Bytes08 = [];
    }

    internal struct Block32Slot10
    {
        public static byte[] Bytes10 = [];
    }

    internal struct Block32Slot11
    {
        public static byte[] Bytes11 = [];
    }

    internal struct Block32Slot16
    {
        public static byte[] Bytes16 = [];
    }

    internal struct Block32Slot26
    {
        public static byte[] Bytes26 = [];
    }

    internal struct Block32Slot31
    {
        public static byte[] Bytes31 = [];
    }

    internal struct Block32Slot52
    {
        public static byte[] Bytes52 = [];
    }

    internal struct Block32Slot53
    {
        public static byte[] Bytes53 = [];
    }

    internal struct Block32Slot56
    {
        public static byte[] Bytes56 = [];
    }

    internal struct Block32Slot58
    {
        public static byte[] Bytes58 = [];
    }

    internal struct Block32Slot65
    {
        public static byte[] Bytes65 = [];
    }

    internal struct Block32_61
    {
        public static byte[] Data32_61 = [];
    }

    internal struct Block48Slot13
    {
        public static byte[] Bytes13 = [];
    }

    internal struct Block48Slot28
    {
        public static byte[] Bytes28 = [];
    }

    internal struct Block48Slot33
    {
        public static byte[] Bytes33 = [];
    }

    internal struct Block48Slot47
    {
        public static byte[] Bytes47 = [];
    }

    internal struct Block48Slot62
    {
        public static byte[] Bytes62 = [];
    }

    internal struct Block48_62
    {
        public static byte[] Data48_62 = [];
    }

    internal struct Block64Slot36
    {
        public static byte[] Bytes36 = [];
    }

    internal struct Block64Slot50
    {
        public static byte[] Bytes50 = [];
    }

    internal struct Block128Slot45
    {
        public static byte[] Bytes45 = [];
    }

    internal struct ByteBlob01
    {
        public static byte[] BlockData62 = [];
    }

    internal struct ByteBlob02
    {
        public static byte[] Payload02 = [];
    }

    internal struct ByteBlob03
    {
        public static byte[] Payload03 = [];
    }

    internal struct ByteBlob04
    {
        public static byte[] Payload04 = [];
    }

    internal struct ByteBlob05
    {
        public static byte[] Payload05 = [];
    }

    internal struct ByteBlob06
    {
        public static byte[] Payload06 = [];
    }

    internal struct ByteBlob07
    {
        public static byte[] Payload07 = [];
    }

    internal struct ByteBlob08
    {
        public static byte[] Payload08 = [];
    }

    internal struct ByteBlob09
    {
        public static byte[] Payload09 = [];
    }

    internal struct ByteBlob10
    {
        public static byte[] Payload10 = [];
    }

    internal struct ByteBlob11
    {
        public static byte[] Payload11 = [];
    }

    internal struct ByteBlob12
    {
        public static byte[] Payload12 = [];
    }

    internal struct ByteBlob012
    {
        public static byte[] ttl = [];
    }

    internal struct ByteBlob13
    {
        public static byte[] Payload13 = [];
    }

    internal struct ByteBlob14
    {
        public static byte[] Payload14 = [];
    }

    internal struct ByteBlob15
    {
        public static byte[] Payload15 = [];
    }

    internal struct ByteBlob16
    {
        public static byte[] Payload16 = [];
    }

    internal struct ByteBlob17
    {
        public static byte[] Payload17 = [];
    }

    internal struct ByteBlob18
    {
        public static byte[] Payload18 = [];
    }

    internal struct ByteBlob19
    {
        public static byte[] Payload19 = [];
    }

    internal struct ByteBlob20
    {
        public static byte[] Payload20 = [];
    }

    internal struct ByteBlob21
    {
        public static byte[] Payload21 = [];
    }

    internal struct ByteBlob22
    {
        public static byte[] Payload22 = [];
    }

    internal struct ByteBlob022
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob23
    {
        public static byte[] Payload23 = [];
    }

    internal struct ByteBlob24
    {
        public static byte[] Payload24 = [];
    }

    internal struct ByteBlob25
    {
        public static byte[] Payload25 = [];
    }

    internal struct ByteBlob26
    {
        public static byte[] Payload26 = [];
    }

    internal struct ByteBlob27
    {
        public static byte[] Payload27 = [];
    }

    internal struct ByteBlob28
    {
        public static byte[] Payload28 = [];
    }

    internal struct ByteBlob29
    {
        public static byte[] Payload29 = [];
    }

    internal struct ByteBlob30
    {
        public static byte[] Payload30 = [];
    }

    internal struct ByteBlob31
    {
        public static byte[] Payload31 = [];
    }

    internal struct ByteBlob32
    {
        public static byte[] Payload32 = [];
    }

    internal struct ByteBlob032
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob33
    {
        public static byte[] Payload33 = [];
    }

    internal struct ByteBlob34
    {
        public static byte[] Payload34 = [];
    }

    internal struct ByteBlob35
    {
        public static byte[] Payload35 = [];
    }

    internal struct ByteBlob36
    {
        public static byte[] Payload36 = [];
    }

    internal struct ByteBlob37
    {
        public static byte[] Payload37 = [];
    }

    internal struct ByteBlob38
    {
        public static byte[] Payload38 = [];
    }

    internal struct ByteBlob39
    {
        public static byte[] Payload39 = [];
    }

    internal struct ByteBlob40
    {
        public static byte[] Payload40 = [];
    }

    internal struct ByteBlob41
    {
        public static byte[] tmp = [];
    }

    internal struct ByteBlob42
    {
        public static byte[] Payload42 = [];
    }

    internal struct ByteBlob042
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob43
    {
        public static byte[] Payload43 = [];
    }

    internal struct ByteBlob44
    {
        public static byte[] Payload44 = [];
    }

    internal struct ByteBlob45
    {
        public static byte[] Payload45 = [];
    }

    internal struct ByteBlob46
    {
        public static byte[] Payload46 = [];
    }

    internal struct ByteBlob47
    {
        public static byte[] Payload47 = [];
    }

    internal struct ByteBlob48
    {
        public static byte[] Payload48 = [];
    }

    internal struct ByteBlob49
    {
        public static byte[] Payload49 = [];
    }

    internal struct ByteBlob50
    {
        public static byte[] Payload50 = [];
    }

    internal struct ByteBlob51
    {
        public static byte[] Payload51 = [];
    }

    internal struct ByteBlob52
    {
        public static byte[] Payload52 = [];
    }

    internal struct ByteBlob052
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob53
    {
        public static byte[] Payload53 = [];
    }

    internal struct ByteBlob54
    {
        public static byte[] Payload54 = [];
    }

    internal struct ByteBlob55
    {
        public static byte[] Payload55 = [];
    }

    internal struct ByteBlob56
    {
        public static byte[] Payload56 = [];
    }

    internal struct ByteBlob57
    {
        public static byte[] Payload57 = [];
    }

    internal struct ByteBlob58
    {
        public static byte[] Payload58 = [];
    }

    internal struct ByteBlob59
    {
        public static byte[] Payload59 = [];
    }

    internal struct ByteBlob60
    {
        public static byte[] Payload60 = [];
    }

    internal struct ByteBlob61
    {
        public static byte[] Payload61 = [];
    }

    internal struct ByteBlob62
    {
        public static byte[] Payload62 = [];
    }

    internal struct ByteBlob062
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob63
    {
        public static byte[] Payload63 = [];
    }

    internal struct ByteBlob64
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob65
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob66
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob072
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob082
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob092
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob102
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob112
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob122
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob132
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob142
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob152
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob162
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob172
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob182
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob192
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob202
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob212
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob222
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob232
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob242
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob252
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob262
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob272
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob282
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob292
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob302
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob312
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob322
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob332
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob342
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob352
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob362
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob372
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob382
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob392
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob402
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob412
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob422
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob432
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob442
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob452
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob462
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob472
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob482
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob492
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob502
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob512
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob522
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob532
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob542
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob552
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob562
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob572
    {
        public static byte[] txt = [];
    }

    internal struct ByteBlob582
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob592
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob602
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob612
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob622
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlob632
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock01
    {
        public static byte[] Block62Data = [];
    }

    internal struct ByteBlock01Size16
    {
        public static byte[] Bytes75 = [];
    }

    internal struct ByteBlock02
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock02Size16
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock03
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock03Size16
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock04
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock04Size16
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock05
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock05Size16
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock06
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock06Size16
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock07
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock08
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock09
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock10
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock11
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock12
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock13
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock14
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock15
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock015
    {
        public static byte[] BlockData01 = [];
    }

    internal struct ByteBlock16
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock016
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock16Set65
    {
        public static byte[] Payload65 = [];
    }

    internal struct ByteBlock16Slot18
    {
        public static byte[] Slot18Data = [];
    }

    internal struct ByteBlock16Slot19
    {
        public static byte[] Slot19Data = [];
    }

    internal struct ByteBlock16Slot20
    {
        public static byte[] Slot20Data = [];
    }

    internal struct ByteBlock16Slot23
    {
        public static byte[] Slot23Data = [];
    }

    internal struct ByteBlock16Slot24
    {
        public static byte[] Slot24Data = [];
    }

    internal struct ByteBlock16Slot25
    {
        public static byte[] Slot25Data = [];
    }

    internal struct ByteBlock16Slot27
    {
        public static byte[] Slot27Data = [];
    }

    internal struct ByteBlock16Slot28
    {
        public static byte[] Slot28Data = [];
    }

    internal struct ByteBlock16Slot29
    {
        public static byte[] Slot29Data = [];
    }

    internal struct ByteBlock16Slot31
    {
        public static byte[] Slot31Data = [];
    }

    internal struct ByteBlock16Slot32
    {
        public static byte[] Slot32Data = [];
    }

    internal struct ByteBlock16Slot33
    {
        public static byte[] Slot33Data = [];
    }

    internal struct ByteBlock16Slot35
    {
        public static byte[] Slot35Data = [];
    }

    internal struct ByteBlock16Slot36
    {
        public static byte[] Slot36Data = [];
    }

    internal struct ByteBlock16Slot37
    {
        public static byte[] Slot37Data = [];
    }

    internal struct ByteBlock16Slot39
    {
        public static byte[] Slot39Data = [];
    }

    internal struct ByteBlock16Slot40
    {
        public static byte[] Slot40Data = [];
    }

    internal struct ByteBlock16Slot41
    {
        public static byte[] Slot41Data = [];
    }

    internal struct ByteBlock16Slot43
    {
        public static byte[] Slot43Data = [];
    }

    internal struct ByteBlock16Slot44
    {
        public static byte[] Slot44Data = [];
    }

    internal struct ByteBlock16Slot45
    {
        public static byte[] Slot45Data = [];
    }

    internal struct ByteBlock16Slot58
    {
        public static byte[] Slot58Data = [];
    }

    internal struct ByteBlock16Slot59
    {
        public static byte[] Slot59Data = [];
    }

    internal struct ByteBlock16Slot60
    {
        public static byte[] Slot60Data = [];
    }

    internal struct ByteBlock17
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock18
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock19
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock20
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock21
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock22
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock23
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock24
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock25
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock025
    {
        public static byte[] BlockData02 = [];
    }

    internal struct ByteBlock26
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock026
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock27
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock28
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock29
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock30
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock31
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock32
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock32Slot17
    {
        public static byte[] Slot17Data = [];
    }

    internal struct ByteBlock32Slot21
    {
        public static byte[] Slot21Data = [];
    }

    internal struct ByteBlock32Slot22
    {
        public static byte[] Slot22Data = [];
    }

    internal struct ByteBlock32Slot26
    {
        public static byte[] Slot26Data = [];
    }

    internal struct ByteBlock32Slot30
    {
        public static byte[] Slot30Data = [];
    }

    internal struct ByteBlock32Slot34
    {
        public static byte[] Slot34Data = [];
    }

    internal struct ByteBlock32Slot38
    {
        public static byte[] Slot38Data = [];
    }

    internal struct ByteBlock32Slot42
    {
        public static byte[] Slot42Data = [];
    }

    internal struct ByteBlock32Slot56
    {
        public static byte[] Slot56Data = [];
    }

    internal struct ByteBlock33
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock34
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock35
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock035
    {
        public static byte[] BlockData03 = [];
    }

    internal struct ByteBlock36
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock036
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock37
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock38
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock39
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock40
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock41
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock42
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock43
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock44
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock45
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock045
    {
        public static byte[] BlockData04 = [];
    }

    internal struct ByteBlock46
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock046
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock47
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock48
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock48Slot16
    {
        public static byte[] Slot16Data = [];
    }

    internal struct ByteBlock48Slot46
    {
        public static byte[] Slot46Data = [];
    }

    internal struct ByteBlock48Slot55
    {
        public static byte[] Slot55Data = [];
    }

    internal struct ByteBlock48Slot57
    {
        public static byte[] Slot57Data = [];
    }

    internal struct ByteBlock48Slot61
    {
        public static byte[] Slot61Data = [];
    }

    internal struct ByteBlock48Slot62
    {
        public static byte[] Slot62Data = [];
    }

    internal struct ByteBlock49
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock50
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock51
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock52
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock53
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock54
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock55
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock055
    {
        public static byte[] BlockData05 = [];
    }

    internal struct ByteBlock56
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock056
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock57
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock58
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock59
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock60
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock61
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock62
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock63
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock64
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock64Slot47
    {
        public static byte[] Slot47Data = [];
    }

    internal struct ByteBlock64Slot48
    {
        public static byte[] Slot48Data = [];
    }

    internal struct ByteBlock64Slot49
    {
        public static byte[] Slot49Data = [];
    }

    internal struct ByteBlock64Slot50
    {
        public static byte[] Slot50Data = [];
    }

    internal struct ByteBlock64Slot53
    {
        public static byte[] Slot53Data = [];
    }

    internal struct ByteBlock64Slot54
    {
        public static byte[] Slot54Data = [];
    }

    internal struct ByteBlock65
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock065
    {
        public static byte[] BlockData06 = [];
    }

    internal struct ByteBlock66
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock066
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock67
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock68
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock69
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock70
    {
        public static byte[] Payload = [];
    }

    internal struct ByteBlock74
    {
        public static byte[] Bytes74 = [];
    }

    internal struct ByteBlock075
    {
        public static byte[] BlockData07 = [];
    }

    internal struct ByteBlock076
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock80Slot51
    {
        public static byte[] Slot51Data = [];
    }

    internal struct ByteBlock80Slot52
    {
        public static byte[] Slot52Data = [];
    }

    internal struct ByteBlock085
    {
        public static byte[] BlockData08 = [];
    }

    internal struct ByteBlock086
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock095
    {
        public static byte[] BlockData09 = [];
    }

    internal struct ByteBlock096
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock105
    {
        public static byte[] BlockData10 = [];
    }

    internal struct ByteBlock106
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock115
    {
        public static byte[] BlockData11 = [];
    }

    internal struct ByteBlock116
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock125
    {
        public static byte[] BlockData12 = [];
    }

    internal struct ByteBlock126
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock135
    {
        public static byte[] BlockData13 = [];
    }

    internal struct ByteBlock136
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock145
    {
        public static byte[] BlockData14 = [];
    }

    internal struct ByteBlock146
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock155
    {
        public static byte[] BlockData15 = [];
    }

    internal struct ByteBlock156
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock165
    {
        public static byte[] BlockData16 = [];
    }

    internal struct ByteBlock166
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock175
    {
        public static byte[] BlockData17 = [];
    }

    internal struct ByteBlock176
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock185
    {
        public static byte[] BlockData18 = [];
    }

    internal struct ByteBlock186
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock195
    {
        public static byte[] BlockData19 = [];
    }

    internal struct ByteBlock196
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock205
    {
        public static byte[] BlockData20 = [];
    }

    internal struct ByteBlock206
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock215
    {
        public static byte[] BlockData21 = [];
    }

    internal struct ByteBlock216
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock225
    {
        public static byte[] BlockData22 = [];
    }

    internal struct ByteBlock226
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock235
    {
        public static byte[] BlockData23 = [];
    }

    internal struct ByteBlock236
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock238
    {
        public static byte[] BlockData23 = [];
    }

    internal struct ByteBlock245
    {
        public static byte[] BlockData24 = [];
    }

    internal struct ByteBlock246
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock248
    {
        public static byte[] BlockData24 = [];
    }

    internal struct ByteBlock253
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock255
    {
        public static byte[] BlockData25 = [];
    }

    internal struct ByteBlock256
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock258
    {
        public static byte[] BlockData25 = [];
    }

    internal struct ByteBlock263
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock265
    {
        public static byte[] BlockData26 = [];
    }

    internal struct ByteBlock266
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock268
    {
        public static byte[] BlockData26 = [];
    }

    internal struct ByteBlock273
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock275
    {
        public static byte[] BlockData27 = [];
    }

    internal struct ByteBlock276
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock278
    {
        public static byte[] BlockData27 = [];
    }

    internal struct ByteBlock283
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock285
    {
        public static byte[] BlockData28 = [];
    }

    internal struct ByteBlock286
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock288
    {
        public static byte[] BlockData28 = [];
    }

    internal struct ByteBlock293
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock295
    {
        public static byte[] BlockData29 = [];
    }

    internal struct ByteBlock296
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock298
    {
        public static byte[] BlockData29 = [];
    }

    internal struct ByteBlock303
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock305
    {
        public static byte[] BlockData30 = [];
    }

    internal struct ByteBlock306
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock308
    {
        public static byte[] BlockData30 = [];
    }

    internal struct ByteBlock313
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock315
    {
        public static byte[] BlockData31 = [];
    }

    internal struct ByteBlock316
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock318
    {
        public static byte[] BlockData31 = [];
    }

    internal struct ByteBlock323
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock325
    {
        public static byte[] BlockData32 = [];
    }

    internal struct ByteBlock326
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock328
    {
        public static byte[] BlockData32 = [];
    }

    internal struct ByteBlock333
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock335
    {
        public static byte[] BlockData33 = [];
    }

    internal struct ByteBlock336
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock338
    {
        public static byte[] BlockData33 = [];
    }

    internal struct ByteBlock343
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock345
    {
        public static byte[] BlockData34 = [];
    }

    internal struct ByteBlock346
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock348
    {
        public static byte[] BlockData34 = [];
    }

    internal struct ByteBlock353
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock355
    {
        public static byte[] BlockData35 = [];
    }

    internal struct ByteBlock356
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock358
    {
        public static byte[] BlockData35 = [];
    }

    internal struct ByteBlock363
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock365
    {
        public static byte[] BlockData36 = [];
    }

    internal struct ByteBlock366
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock368
    {
        public static byte[] BlockData36 = [];
    }

    internal struct ByteBlock373
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock375
    {
        public static byte[] BlockData37 = [];
    }

    internal struct ByteBlock376
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock378
    {
        public static byte[] BlockData37 = [];
    }

    internal struct ByteBlock385
    {
        public static byte[] BlockData38 = [];
    }

    internal struct ByteBlock386
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock388
    {
        public static byte[] BlockData38 = [];
    }

    internal struct ByteBlock395
    {
        public static byte[] BlockData39 = [];
    }

    internal struct ByteBlock396
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock398
    {
        public static byte[] BlockData39 = [];
    }

    internal struct ByteBlock405
    {
        public static byte[] BlockData40 = [];
    }

    internal struct ByteBlock406
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock408
    {
        public static byte[] BlockData40 = [];
    }

    internal struct ByteBlock415
    {
        public static byte[] BlockData41 = [];
    }

    internal struct ByteBlock416
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock418
    {
        public static byte[] BlockData41 = [];
    }

    internal struct ByteBlock425
    {
        public static byte[] BlockData42 = [];
    }

    internal struct ByteBlock426
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock428
    {
        public static byte[] BlockData42 = [];
    }

    internal struct ByteBlock435
    {
        public static byte[] BlockData43 = [];
    }

    internal struct ByteBlock436
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock438
    {
        public static byte[] BlockData43 = [];
    }

    internal struct ByteBlock445
    {
        public static byte[] BlockData44 = [];
    }

    internal struct ByteBlock446
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock448
    {
        public static byte[] BlockData44 = [];
    }

    internal struct ByteBlock455
    {
        public static byte[] BlockData45 = [];
    }

    internal struct ByteBlock456
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock458
    {
        public static byte[] BlockData45 = [];
    }

    internal struct ByteBlock465
    {
        public static byte[] BlockData46 = [];
    }

    internal struct ByteBlock466
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock468
    {
        public static byte[] BlockData46 = [];
    }

    internal struct ByteBlock475
    {
        public static byte[] BlockData47 = [];
    }

    internal struct ByteBlock476
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock478
    {
        public static byte[] BlockData47 = [];
    }

    internal struct ByteBlock485
    {
        public static byte[] BlockData48 = [];
    }

    internal struct ByteBlock486
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock487
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock488
    {
        public static byte[] BlockData48 = [];
    }

    internal struct ByteBlock493
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock495
    {
        public static byte[] BlockData49 = [];
    }

    internal struct ByteBlock496
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock497
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock498
    {
        public static byte[] BlockData49 = [];
    }

    internal struct ByteBlock505
    {
        public static byte[] BlockData50 = [];
    }

    internal struct ByteBlock506
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock507
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock508
    {
        public static byte[] BlockData50 = [];
    }

    internal struct ByteBlock515
    {
        public static byte[] BlockData51 = [];
    }

    internal struct ByteBlock516
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock517
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock518
    {
        public static byte[] BlockData51 = [];
    }

    internal struct ByteBlock525
    {
        public static byte[] BlockData52 = [];
    }

    internal struct ByteBlock526
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock527
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock528
    {
        public static byte[] BlockData52 = [];
    }

    internal struct ByteBlock535
    {
        public static byte[] BlockData53 = [];
    }

    internal struct ByteBlock536
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock537
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock538
    {
        public static byte[] BlockData53 = [];
    }

    internal struct ByteBlock545
    {
        public static byte[] BlockData54 = [];
    }

    internal struct ByteBlock546
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock547
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock548
    {
        public static byte[] BlockData54 = [];
    }

    internal struct ByteBlock553
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock555
    {
        public static byte[] BlockData55 = [];
    }

    internal struct ByteBlock556
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock558
    {
        public static byte[] BlockData55 = [];
    }

    internal struct ByteBlock563
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock565
    {
        public static byte[] BlockData56 = [];
    }

    internal struct ByteBlock566
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock568
    {
        public static byte[] BlockData56 = [];
    }

    internal struct ByteBlock575
    {
        public static byte[] BlockData57 = [];
    }

    internal struct ByteBlock576
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock577
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock578
    {
        public static byte[] BlockData57 = [];
    }

    internal struct ByteBlock585
    {
        public static byte[] BlockData58 = [];
    }

    internal struct ByteBlock586
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock587
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock589
    {
        public static byte[] Bytes58 = [];
    }

    internal struct ByteBlock595
    {
        public static byte[] BlockData59 = [];
    }

    internal struct ByteBlock596
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock597
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock599
    {
        public static byte[] Bytes59 = [];
    }

    internal struct ByteBlock605
    {
        public static byte[] BlockData60 = [];
    }

    internal struct ByteBlock606
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock607
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock609
    {
        public static byte[] Bytes60 = [];
    }

    internal struct ByteBlock0610
    {
        public static byte[] Bytes06 = [];
    }

    internal struct ByteBlock615
    {
        public static byte[] BlockData61 = [];
    }

    internal struct ByteBlock616
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock617
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock619
    {
        public static byte[] Bytes61 = [];
    }

    internal struct ByteBlock625
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock626
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock629
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock633
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock635
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock636
    {
        public static byte[] Values = [];
    }

    internal struct ByteBlock639
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock663
    {
        public static byte[] Data = [];
    }

    internal struct ByteBlock0710
    {
        public static byte[] Bytes07 = [];
    }

    internal struct ByteBlock0810
    {
        public static byte[] Bytes08 = [];
    }

    internal struct ByteBlock0910
    {
        public static byte[] Bytes09 = [];
    }

    internal struct ByteBlock1010
    {
        public static byte[] Bytes10 = [];
    }

    internal struct ByteBlock1110
    {
        public static byte[] Bytes11 = [];
    }

    internal struct ByteBlock1210
    {
        public static byte[] Bytes12 = [];
    }

    internal struct ByteBlock1310
    {
        public static byte[] Bytes13 = [];
    }

    internal struct ByteBlock1410
    {
        public static byte[] Bytes14 = [];
    }

    internal struct ByteBlock1510
    {
        public static byte[] Bytes15 = [];
    }

    internal struct ByteBlock1610
    {
        public static byte[] Bytes16 = [];
    }

    internal struct ByteBlock1710
    {
        public static byte[] Bytes17 = [];
    }

    internal struct ByteBlock1810
    {
        public static byte[] Bytes18 = [];
    }

    internal struct ByteBlock1910
    {
        public static byte[] Bytes19 = [];
    }

    internal struct ByteBlock2010
    {
        public static byte[] Bytes20 = [];
    }

    internal struct ByteBlock2110
    {
        public static byte[] Bytes21 = [];
    }

    internal struct ByteBlock2210
    {
        public static byte[] Bytes22 = [];
    }

    internal struct ByteBlock2310
    {
        public static byte[] Bytes23 = [];
    }

    internal struct ByteBlock2410
    {
        public static byte[] Bytes24 = [];
    }

    internal struct ByteBlock2510
    {
        public static byte[] Bytes25 = [];
    }

    internal struct ByteBlock2610
    {
        public static byte[] Bytes26 = [];
    }

    internal struct ByteBlock2710
    {
        public static byte[] Bytes27 = [];
    }

    internal struct ByteBlock2810
    {
        public static byte[] Bytes28 = [];
    }

    internal struct ByteBlock2910
    {
        public static byte[] Bytes29 = [];
    }

    internal struct ByteBlock2911
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3010
    {
        public static byte[] Bytes30 = [];
    }

    internal struct ByteBlock3011
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3110
    {
        public static byte[] Bytes31 = [];
    }

    internal struct ByteBlock3111
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3210
    {
        public static byte[] Bytes32 = [];
    }

    internal struct ByteBlock3211
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3310
    {
        public static byte[] Bytes33 = [];
    }

    internal struct ByteBlock3311
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3410
    {
        public static byte[] Bytes34 = [];
    }

    internal struct ByteBlock3411
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3510
    {
        public static byte[] Bytes35 = [];
    }

    internal struct ByteBlock3511
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3610
    {
        public static byte[] Bytes36 = [];
    }

    internal struct ByteBlock3611
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3710
    {
        public static byte[] Bytes37 = [];
    }

    internal struct ByteBlock3711
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3810
    {
        public static byte[] Bytes38 = [];
    }

    internal struct ByteBlock3811
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock3910
    {
        public static byte[] Bytes39 = [];
    }

    internal struct ByteBlock3911
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4010
    {
        public static byte[] Bytes40 = [];
    }

    internal struct ByteBlock4011
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4110
    {
        public static byte[] Bytes41 = [];
    }

    internal struct ByteBlock4111
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4210
    {
        public static byte[] Bytes42 = [];
    }

    internal struct ByteBlock4211
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4310
    {
        public static byte[] Bytes43 = [];
    }

    internal struct ByteBlock4311
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4410
    {
        public static byte[] Bytes44 = [];
    }

    internal struct ByteBlock4411
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4510
    {
        public static byte[] Bytes45 = [];
    }

    internal struct ByteBlock4511
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4610
    {
        public static byte[] Bytes46 = [];
    }

    internal struct ByteBlock4611
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4710
    {
        public static byte[] Bytes47 = [];
    }

    internal struct ByteBlock4711
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4810
    {
        public static byte[] Bytes48 = [];
    }

    internal struct ByteBlock4811
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock4910
    {
        public static byte[] Bytes49 = [];
    }

    internal struct ByteBlock4911
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5010
    {
        public static byte[] Bytes50 = [];
    }

    internal struct ByteBlock5011
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5110
    {
        public static byte[] Bytes51 = [];
    }

    internal struct ByteBlock5111
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5210
    {
        public static byte[] Bytes52 = [];
    }

    internal struct ByteBlock5211
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5310
    {
        public static byte[] Bytes53 = [];
    }

    internal struct ByteBlock5311
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5410
    {
        public static byte[] Bytes54 = [];
    }

    internal struct ByteBlock5411
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5510
    {
        public static byte[] Bytes55 = [];
    }

    internal struct ByteBlock5511
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5610
    {
        public static byte[] Bytes56 = [];
    }

    internal struct ByteBlock5611
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5710
    {
        public static byte[] Bytes57 = [];
    }

    internal struct ByteBlock5711
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5810
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock5910
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock6010
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteBlock6110
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable01Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable02Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable03Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable04Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable05Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable06Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable07Size96
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable08Size64
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable09Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable10Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable11Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable12Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable13Size32
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable014
    {
        public static byte[] Payload01 = [];
    }

    internal struct ByteTable14Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable015
    {
        public static byte[] Data01 = [];
    }

    internal struct ByteTable15Size112
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable16A
    {
        public static byte[] ByteData16A = [];
    }

    internal struct ByteTable16AA
    {
        public static byte[] ByteData16AA = [];
    }

    internal struct ByteTable16AB
    {
        public static byte[] ByteData16AB = [];
    }

    internal struct ByteTable16AC
    {
        public static byte[] ByteData16AC = [];
    }

    internal struct ByteTable16AD
    {
        public static byte[] ByteData16AD = [];
    }

    internal struct ByteTable16AE
    {
        public static byte[] ByteData16AE = [];
    }

    internal struct ByteTable16AF
    {
        public static byte[] ByteData16AF = [];
    }

    internal struct ByteTable16AG
    {
        public static byte[] ByteData16AG = [];
    }

    internal struct ByteTable16AH
    {
        public static byte[] ByteData16AH = [];
    }

    internal struct ByteTable16AI
    {
        public static byte[] ByteData16AI = [];
    }

    internal struct ByteTable16AJ
    {
        public static byte[] ByteData16AJ = [];
    }

    internal struct ByteTable16AK
    {
        public static byte[] ByteData16AK = [];
    }

    internal struct ByteTable16AL
    {
        public static byte[] ByteData16AL = [];
    }

    internal struct ByteTable16AM
    {
        public static byte[] ByteData16AM = [];
    }

    internal struct ByteTable16AN
    {
        public static byte[] ByteData16AN = [];
    }

    internal struct ByteTable16B
    {
        public static byte[] ByteData16B = [];
    }

    internal struct ByteTable16C
    {
        public static byte[] ByteData16C = [];
    }

    internal struct ByteTable16D
    {
        public static byte[] ByteData16D = [];
    }

    internal struct ByteTable16E
    {
        public static byte[] ByteData16E = [];
    }

    internal struct ByteTable16F
    {
        public static byte[] ByteData16F = [];
    }

    internal struct ByteTable16G
    {
        public static byte[] ByteData16G = [];
    }

    internal struct ByteTable16H
    {
        public static byte[] ByteData16H = [];
    }

    internal struct ByteTable16I
    {
        public static byte[] ByteData16I = [];
    }

    internal struct ByteTable16J
    {
        public static byte[] ByteData16J = [];
    }

    internal struct ByteTable16K
    {
        public static byte[] ByteData16K = [];
    }

    internal struct ByteTable16L
    {
        public static byte[] ByteData16L = [];
    }

    internal struct ByteTable16M
    {
        public static byte[] ByteData16M = [];
    }

    internal struct ByteTable16N
    {
        public static byte[] ByteData16N = [];
    }

    internal struct ByteTable16O
    {
        public static byte[] ByteData16O = [];
    }

    internal struct ByteTable16P
    {
        public static byte[] ByteData16P = [];
    }

    internal struct ByteTable16Q
    {
        public static byte[] ByteData16Q = [];
    }

    internal struct ByteTable16R
    {
        public static byte[] ByteData16R = [];
    }

    internal struct ByteTable16S
    {
        public static byte[] ByteData16S = [];
    }

    internal struct ByteTable16Size64
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable16T
    {
        public static byte[] ByteData16T = [];
    }

    internal struct ByteTable16U
    {
        public static byte[] ByteData16U = [];
    }

    internal struct ByteTable16V
    {
        public static byte[] ByteData16V = [];
    }

    internal struct ByteTable16W
    {
        public static byte[] ByteData16W = [];
    }

    internal struct ByteTable16X
    {
        public static byte[] ByteData16X = [];
    }

    internal struct ByteTable16Y
    {
        public static byte[] ByteData16Y = [];
    }

    internal struct ByteTable16Z
    {
        public static byte[] ByteData16Z = [];
    }

    internal struct ByteTable17Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable18Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable19Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable20Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable21Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable22Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable23Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable024
    {
        public static byte[] Table02Bytes = [];
    }

    internal struct ByteTable24Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable025
    {
        public static byte[] Payload02 = [];
    }

    internal struct ByteTable25Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable026
    {
        public static byte[] Data02 = [];
    }

    internal struct ByteTable26Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable27Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable28Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable29Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable30Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable31Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable32A
    {
        public static byte[] ByteData32A = [];
    }

    internal struct ByteTable32B
    {
        public static byte[] ByteData32B = [];
    }

    internal struct ByteTable32C
    {
        public static byte[] ByteData32C = [];
    }

    internal struct ByteTable32D
    {
        public static byte[] ByteData32D = [];
    }

    internal struct ByteTable32E
    {
        public static byte[] ByteData32E = [];
    }

    internal struct ByteTable32F
    {
        public static byte[] ByteData32F = [];
    }

    internal struct ByteTable32G
    {
        public static byte[] ByteData32G = [];
    }

    internal struct ByteTable32H
    {
        public static byte[] ByteData32H = [];
    }

    internal struct ByteTable32I
    {
        public static byte[] ByteData32I = [];
    }

    internal struct ByteTable32J
    {
        public static byte[] ByteData32J = [];
    }

    internal struct ByteTable32K
    {
        public static byte[] ByteData32K = [];
    }

    internal struct ByteTable32L
    {
        public static byte[] ByteData32L = [];
    }

    internal struct ByteTable32Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable33Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable034
    {
        public static byte[] Table03Bytes = [];
    }

    internal struct ByteTable34Size64
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable035
    {
        public static byte[] Payload03 = [];
    }

    internal struct ByteTable35Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable036
    {
        public static byte[] Data03 = [];
    }

    internal struct ByteTable36Size80
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable37Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable38Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable39Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable40Size32
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable41Size32
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable42Size32
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable43Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable044
    {
        public static byte[] Table04Bytes = [];
    }

    internal struct ByteTable44Size32
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable045
    {
        public static byte[] Payload04 = [];
    }

    internal struct ByteTable45Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable046
    {
        public static byte[] Data04 = [];
    }

    internal struct ByteTable46Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable47Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable48A
    {
        public static byte[] ByteData48A = [];
    }

    internal struct ByteTable48B
    {
        public static byte[] ByteData48B = [];
    }

    internal struct ByteTable48C
    {
        public static byte[] ByteData48C = [];
    }

    internal struct ByteTable48D
    {
        public static byte[] ByteData48D = [];
    }

    internal struct ByteTable48E
    {
        public static byte[] ByteData48E = [];
    }

    internal struct ByteTable48F
    {
        public static byte[] ByteData48F = [];
    }

    internal struct ByteTable48G
    {
        public static byte[] ByteData48G = [];
    }

    internal struct ByteTable48H
    {
        public static byte[] ByteData48H = [];
    }

    internal struct ByteTable48I
    {
        public static byte[] ByteData48I = [];
    }

    internal struct ByteTable48J
    {
        public static byte[] ByteData48J = [];
    }

    internal struct ByteTable48Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable49Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable50Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable51Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable52Size48
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable53Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable054
    {
        public static byte[] Table05Bytes = [];
    }

    internal struct ByteTable54Size16
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable055
    {
        public static byte[] Payload05 = [];
    }

    internal struct ByteTable55Size32
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable056
    {
        public static byte[] Data05 = [];
    }

    internal struct ByteTable064
    {
        public static byte[] Table06Bytes = [];
    }

    internal struct ByteTable64A
    {
        public static byte[] ByteData64A = [];
    }

    internal struct ByteTable64B
    {
        public static byte[] ByteData64B = [];
    }

    internal struct ByteTable64C
    {
        public static byte[] ByteData64C = [];
    }

    internal struct ByteTable065
    {
        public static byte[] Payload06 = [];
    }

    internal struct ByteTable066
    {
        public static byte[] Data06 = [];
    }

    internal struct ByteTable68
    {
        public static byte[] Bytes68 = [];
    }

    internal struct ByteTable69
    {
        public static byte[] Block01Data = [];
    }

    internal struct ByteTable70
    {
        public static byte[] Bytes70 = [];
    }

    internal struct ByteTable71
    {
        public static byte[] Bytes71 = [];
    }

    internal struct ByteTable72
    {
        public static byte[] Bytes72 = [];
    }

    internal struct ByteTable73
    {
        public static byte[] Bytes73 = [];
    }

    internal struct ByteTable074
    {
        public static byte[] Table07Bytes = [];
    }

    internal struct ByteTable075
    {
        public static byte[] Payload07 = [];
    }

    internal struct ByteTable076
    {
        public static byte[] Data07 = [];
    }

    internal struct ByteTable084
    {
        public static byte[] Table08Bytes = [];
    }

    internal struct ByteTable085
    {
        public static byte[] Payload08 = [];
    }

    internal struct ByteTable086
    {
        public static byte[] Data08 = [];
    }

    internal struct ByteTable094
    {
        public static byte[] Table09Bytes = [];
    }

    internal struct ByteTable095
    {
        public static byte[] Payload09 = [];
    }

    internal struct ByteTable096
    {
        public static byte[] Data09 = [];
    }

    internal struct ByteTable104
    {
        public static byte[] Table10Bytes = [];
    }

    internal struct ByteTable105
    {
        public static byte[] Payload10 = [];
    }

    internal struct ByteTable106
    {
        public static byte[] Data10 = [];
    }

    internal struct ByteTable107
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable114
    {
        public static byte[] Table11Bytes = [];
    }

    internal struct ByteTable115
    {
        public static byte[] Payload11 = [];
    }

    internal struct ByteTable116
    {
        public static byte[] Data11 = [];
    }

    internal struct ByteTable123
    {
        public static byte[] Bytes12 = [];
    }

    internal struct ByteTable124
    {
        public static byte[] Table12Bytes = [];
    }

    internal struct ByteTable125
    {
        public static byte[] Payload12 = [];
    }

    internal struct ByteTable126
    {
        public static byte[] Data12 = [];
    }

    internal struct ByteTable133
    {
        public static byte[] tab = [];
    }

    internal struct ByteTable134
    {
        public static byte[] Table13Bytes = [];
    }

    internal struct ByteTable135
    {
        public static byte[] Payload13 = [];
    }

    internal struct ByteTable136
    {
        public static byte[] Data13 = [];
    }

    internal struct ByteTable143
    {
        public static byte[] Bytes14 = [];
    }

    internal struct ByteTable144
    {
        public static byte[] Table14Bytes = [];
    }

    internal struct ByteTable145
    {
        public static byte[] Payload14 = [];
    }

    internal struct ByteTable146
    {
        public static byte[] Data14 = [];
    }

    internal struct ByteTable153
    {
        public static byte[] Bytes15 = [];
    }

    internal struct ByteTable154
    {
        public static byte[] Table15Bytes = [];
    }

    internal struct ByteTable155
    {
        public static byte[] Payload15 = [];
    }

    internal struct ByteTable156
    {
        public static byte[] Data15 = [];
    }

    internal struct ByteTable163
    {
        public static byte[] Bytes16 = [];
    }

    internal struct ByteTable164
    {
        public static byte[] Table16Bytes = [];
    }

    internal struct ByteTable165
    {
        public static byte[] Payload16 = [];
    }

    internal struct ByteTable166
    {
        public static byte[] Data16 = [];
    }

    internal struct ByteTable173
    {
        public static byte[] Bytes17 = [];
    }

    internal struct ByteTable174
    {
        public static byte[] Table17Bytes = [];
    }

    internal struct ByteTable175
    {
        public static byte[] Payload17 = [];
    }

    internal struct ByteTable176
    {
        public static byte[] Data17 = [];
    }

    internal struct ByteTable183
    {
        public static byte[] Bytes18 = [];
    }

    internal struct ByteTable184
    {
        public static byte[] Table18Bytes = [];
    }

    internal struct ByteTable185
    {
        public static byte[] Payload18 = [];
    }

    internal struct ByteTable186
    {
        public static byte[] Data18 = [];
    }

    internal struct ByteTable193
    {
        public static byte[] Bytes19 = [];
    }

    internal struct ByteTable194
    {
        public static byte[] Table19Bytes = [];
    }

    internal struct ByteTable195
    {
        public static byte[] Payload19 = [];
    }

    internal struct ByteTable196
    {
        public static byte[] Data19 = [];
    }

    internal struct ByteTable203
    {
        public static byte[] Bytes20 = [];
    }

    internal struct ByteTable204
    {
        public static byte[] Table20Bytes = [];
    }

    internal struct ByteTable205
    {
        public static byte[] Payload20 = [];
    }

    internal struct ByteTable206
    {
        public static byte[] Data20 = [];
    }

    internal struct ByteTable213
    {
        public static byte[] Bytes21 = [];
    }

    internal struct ByteTable214
    {
        public static byte[] Table21Bytes = [];
    }

    internal struct ByteTable215
    {
        public static byte[] Payload21 = [];
    }

    internal struct ByteTable216
    {
        public static byte[] Data21 = [];
    }

    internal struct ByteTable223
    {
        public static byte[] Bytes22 = [];
    }

    internal struct ByteTable224
    {
        public static byte[] Table22Bytes = [];
    }

    internal struct ByteTable225
    {
        public static byte[] Payload22 = [];
    }

    internal struct ByteTable226
    {
        public static byte[] Data22 = [];
    }

    internal struct ByteTable233
    {
        public static byte[] Bytes23 = [];
    }

    internal struct ByteTable234
    {
        public static byte[] Table23Bytes = [];
    }

    internal struct ByteTable235
    {
        public static byte[] Payload23 = [];
    }

    internal struct ByteTable236
    {
        public static byte[] Data23 = [];
    }

    internal struct ByteTable238
    {
        public static byte[] Data23 = [];
    }

    internal struct ByteTable243
    {
        public static byte[] Bytes24 = [];
    }

    internal struct ByteTable244
    {
        public static byte[] Table24Bytes = [];
    }

    internal struct ByteTable245
    {
        public static byte[] Payload24 = [];
    }

    internal struct ByteTable246
    {
        public static byte[] Data24 = [];
    }

    internal struct ByteTable248
    {
        public static byte[] Data24 = [];
    }

    internal struct ByteTable253
    {
        public static byte[] Bytes25 = [];
    }

    internal struct ByteTable254
    {
        public static byte[] Table25Bytes = [];
    }

    internal struct ByteTable255
    {
        public static byte[] Payload25 = [];
    }

    internal struct ByteTable256
    {
        public static byte[] Data25 = [];
    }

    internal struct ByteTable258
    {
        public static byte[] Data25 = [];
    }

    internal struct ByteTable263
    {
        public static byte[] Bytes26 = [];
    }

    internal struct ByteTable264
    {
        public static byte[] Table26Bytes = [];
    }

    internal struct ByteTable265
    {
        public static byte[] Payload26 = [];
    }

    internal struct ByteTable266
    {
        public static byte[] Data26 = [];
    }

    internal struct ByteTable268
    {
        public static byte[] Data26 = [];
    }

    internal struct ByteTable273
    {
        public static byte[] Bytes27 = [];
    }

    internal struct ByteTable274
    {
        public static byte[] Table27Bytes = [];
    }

    internal struct ByteTable275
    {
        public static byte[] Payload27 = [];
    }

    internal struct ByteTable276
    {
        public static byte[] Data27 = [];
    }

    internal struct ByteTable278
    {
        public static byte[] Data27 = [];
    }

    internal struct ByteTable283
    {
        public static byte[] Bytes28 = [];
    }

    internal struct ByteTable284
    {
        public static byte[] Table28Bytes = [];
    }

    internal struct ByteTable285
    {
        public static byte[] Payload28 = [];
    }

    internal struct ByteTable288
    {
        public static byte[] Data28 = [];
    }

    internal struct ByteTable293
    {
        public static byte[] Bytes29 = [];
    }

    internal struct ByteTable294
    {
        public static byte[] Table29Bytes = [];
    }

    internal struct ByteTable295
    {
        public static byte[] Payload29 = [];
    }

    internal struct ByteTable298
    {
        public static byte[] Data29 = [];
    }

    internal struct ByteTable303
    {
        public static byte[] Bytes30 = [];
    }

    internal struct ByteTable304
    {
        public static byte[] Table30Bytes = [];
    }

    internal struct ByteTable305
    {
        public static byte[] Payload30 = [];
    }

    internal struct ByteTable308
    {
        public static byte[] Data30 = [];
    }

    internal struct ByteTable313
    {
        public static byte[] Bytes31 = [];
    }

    internal struct ByteTable314
    {
        public static byte[] Table31Bytes = [];
    }

    internal struct ByteTable315
    {
        public static byte[] Payload31 = [];
    }

    internal struct ByteTable318
    {
        public static byte[] Data31 = [];
    }

    internal struct ByteTable323
    {
        public static byte[] Bytes32 = [];
    }

    internal struct ByteTable324
    {
        public static byte[] Table32Bytes = [];
    }

    internal struct ByteTable325
    {
        public static byte[] Payload32 = [];
    }

    internal struct ByteTable328
    {
        public static byte[] Data32 = [];
    }

    internal struct ByteTable333
    {
        public static byte[] Bytes33 = [];
    }

    internal struct ByteTable334
    {
        public static byte[] Table33Bytes = [];
    }

    internal struct ByteTable335
    {
        public static byte[] Payload33 = [];
    }

    internal struct ByteTable338
    {
        public static byte[] Data33 = [];
    }

    internal struct ByteTable343
    {
        public static byte[] Bytes34 = [];
    }

    internal struct ByteTable344
    {
        public static byte[] Table34Bytes = [];
    }

    internal struct ByteTable345
    {
        public static byte[] Payload34 = [];
    }

    internal struct ByteTable348
    {
        public static byte[] Data34 = [];
    }

    internal struct ByteTable353
    {
        public static byte[] Bytes35 = [];
    }

    internal struct ByteTable354
    {
        public static byte[] Table35Bytes = [];
    }

    internal struct ByteTable355
    {
        public static byte[] Payload35 = [];
    }

    internal struct ByteTable358
    {
        public static byte[] Data35 = [];
    }

    internal struct ByteTable363
    {
        public static byte[] Bytes36 = [];
    }

    internal struct ByteTable364
    {
        public static byte[] Table36Bytes = [];
    }

    internal struct ByteTable365
    {
        public static byte[] Payload36 = [];
    }

    internal struct ByteTable368
    {
        public static byte[] Data36 = [];
    }

    internal struct ByteTable373
    {
        public static byte[] Bytes37 = [];
    }

    internal struct ByteTable374
    {
        public static byte[] Table37Bytes = [];
    }

    internal struct ByteTable375
    {
        public static byte[] Payload37 = [];
    }

    internal struct ByteTable378
    {
        public static byte[] Data37 = [];
    }

    internal struct ByteTable383
    {
        public static byte[] Bytes38 = [];
    }

    internal struct ByteTable384
    {
        public static byte[] Table38Bytes = [];
    }

    internal struct ByteTable385
    {
        public static byte[] Payload38 = [];
    }

    internal struct ByteTable388
    {
        public static byte[] Data38 = [];
    }

    internal struct ByteTable393
    {
        public static byte[] Bytes39 = [];
    }

    internal struct ByteTable394
    {
        public static byte[] Table39Bytes = [];
    }

    internal struct ByteTable395
    {
        public static byte[] Payload39 = [];
    }

    internal struct ByteTable398
    {
        public static byte[] Data39 = [];
    }

    internal struct ByteTable403
    {
        public static byte[] Bytes40 = [];
    }

    internal struct ByteTable404
    {
        public static byte[] Table40Bytes = [];
    }

    internal struct ByteTable405
    {
        public static byte[] Payload40 = [];
    }

    internal struct ByteTable408
    {
        public static byte[] Data40 = [];
    }

    internal struct ByteTable413
    {
        public static byte[] Bytes41 = [];
    }

    internal struct ByteTable414
    {
        public static byte[] Table41Bytes = [];
    }

    internal struct ByteTable415
    {
        public static byte[] Payload41 = [];
    }

    internal struct ByteTable418
    {
        public static byte[] Data41 = [];
    }

    internal struct ByteTable423
    {
        public static byte[] Bytes42 = [];
    }

    internal struct ByteTable424
    {
        public static byte[] Table42Bytes = [];
    }

    internal struct ByteTable425
    {
        public static byte[] Payload42 = [];
    }

    internal struct ByteTable428
    {
        public static byte[] Data42 = [];
    }

    internal struct ByteTable433
    {
        public static byte[] Bytes43 = [];
    }

    internal struct ByteTable434
    {
        public static byte[] Table43Bytes = [];
    }

    internal struct ByteTable435
    {
        public static byte[] Payload43 = [];
    }

    internal struct ByteTable438
    {
        public static byte[] Data43 = [];
    }

    internal struct ByteTable443
    {
        public static byte[] Bytes44 = [];
    }

    internal struct ByteTable444
    {
        public static byte[] Table44Bytes = [];
    }

    internal struct ByteTable445
    {
        public static byte[] Payload44 = [];
    }

    internal struct ByteTable448
    {
        public static byte[] Data44 = [];
    }

    internal struct ByteTable453
    {
        public static byte[] Bytes45 = [];
    }

    internal struct ByteTable454
    {
        public static byte[] Table45Bytes = [];
    }

    internal struct ByteTable455
    {
        public static byte[] Payload45 = [];
    }

    internal struct ByteTable458
    {
        public static byte[] Data45 = [];
    }

    internal struct ByteTable463
    {
        public static byte[] Bytes46 = [];
    }

    internal struct ByteTable464
    {
        public static byte[] Table46Bytes = [];
    }

    internal struct ByteTable465
    {
        public static byte[] Payload46 = [];
    }

    internal struct ByteTable468
    {
        public static byte[] Data46 = [];
    }

    internal struct ByteTable473
    {
        public static byte[] Bytes47 = [];
    }

    internal struct ByteTable474
    {
        public static byte[] Table47Bytes = [];
    }

    internal struct ByteTable475
    {
        public static byte[] Payload47 = [];
    }

    internal struct ByteTable478
    {
        public static byte[] Data47 = [];
    }

    internal struct ByteTable483
    {
        public static byte[] Bytes48 = [];
    }

    internal struct ByteTable484
    {
        public static byte[] Table48Bytes = [];
    }

    internal struct ByteTable485
    {
        public static byte[] Payload48 = [];
    }

    internal struct ByteTable488
    {
        public static byte[] Data48 = [];
    }

    internal struct ByteTable493
    {
        public static byte[] Bytes49 = [];
    }

    internal struct ByteTable494
    {
        public static byte[] Table49Bytes = [];
    }

    internal struct ByteTable495
    {
        public static byte[] Payload49 = [];
    }

    internal struct ByteTable498
    {
        public static byte[] Data49 = [];
    }

    internal struct ByteTable503
    {
        public static byte[] Bytes50 = [];
    }

    internal struct ByteTable504
    {
        public static byte[] Table50Bytes = [];
    }

    internal struct ByteTable505
    {
        public static byte[] Payload50 = [];
    }

    internal struct ByteTable506
    {
        public static byte[] Data50 = [];
    }

    internal struct ByteTable508
    {
        public static byte[] Data50 = [];
    }

    internal struct ByteTable513
    {
        public static byte[] Bytes51 = [];
    }

    internal struct ByteTable514
    {
        public static byte[] Table51Bytes = [];
    }

    internal struct ByteTable515
    {
        public static byte[] Payload51 = [];
    }

    internal struct ByteTable516
    {
        public static byte[] Data51 = [];
    }

    internal struct ByteTable518
    {
        public static byte[] Data51 = [];
    }

    internal struct ByteTable523
    {
        public static byte[] Bytes52 = [];
    }

    internal struct ByteTable524
    {
        public static byte[] Table52Bytes = [];
    }

    internal struct ByteTable525
    {
        public static byte[] Payload52 = [];
    }

    internal struct ByteTable526
    {
        public static byte[] Data52 = [];
    }

    internal struct ByteTable528
    {
        public static byte[] Data52 = [];
    }

    internal struct ByteTable533
    {
        public static byte[] Bytes53 = [];
    }

    internal struct ByteTable534
    {
        public static byte[] Table53Bytes = [];
    }

    internal struct ByteTable535
    {
        public static byte[] Payload53 = [];
    }

    internal struct ByteTable536
    {
        public static byte[] Data53 = [];
    }

    internal struct ByteTable537
    {
        public static byte[] Data53 = [];
    }

    internal struct ByteTable543
    {
        public static byte[] Bytes54 = [];
    }

    internal struct ByteTable544
    {
        public static byte[] Table54Bytes = [];
    }

    internal struct ByteTable545
    {
        public static byte[] Payload54 = [];
    }

    internal struct ByteTable546
    {
        public static byte[] Data54 = [];
    }

    internal struct ByteTable547
    {
        public static byte[] aach = [];
    }

    internal struct ByteTable553
    {
        public static byte[] Bytes55 = [];
    }

    internal struct ByteTable554
    {
        public static byte[] Table55Bytes = [];
    }

    internal struct ByteTable555
    {
        public static byte[] Payload55 = [];
    }

    internal struct ByteTable556
    {
        public static byte[] Data55 = [];
    }

    internal struct ByteTable557
    {
        public static byte[] Data55 = [];
    }

    internal struct ByteTable563
    {
        public static byte[] Bytes56 = [];
    }

    internal struct ByteTable564
    {
        public static byte[] Table56Bytes = [];
    }

    internal struct ByteTable565
    {
        public static byte[] Payload56 = [];
    }

    internal struct ByteTable566
    {
        public static byte[] Data56 = [];
    }

    internal struct ByteTable567
    {
        public static byte[] aacl = [];
    }

    internal struct ByteTable573
    {
        public static byte[] Bytes57 = [];
    }

    internal struct ByteTable574
    {
        public static byte[] Table57Bytes = [];
    }

    internal struct ByteTable575
    {
        public static byte[] Payload57 = [];
    }

    internal struct ByteTable576
    {
        public static byte[] Data57 = [];
    }

    internal struct ByteTable577
    {
        public static byte[] Data57 = [];
    }

    internal struct ByteTable583
    {
        public static byte[] Bytes58 = [];
    }

    internal struct ByteTable584
    {
        public static byte[] Table58Bytes = [];
    }

    internal struct ByteTable585
    {
        public static byte[] Payload58 = [];
    }

    internal struct ByteTable586
    {
        public static byte[] Data58 = [];
    }

    internal struct ByteTable587
    {
        public static byte[] Data58 = [];
    }

    internal struct ByteTable593
    {
        public static byte[] Bytes59 = [];
    }

    internal struct ByteTable594
    {
        public static byte[] Table59Bytes = [];
    }

    internal struct ByteTable595
    {
        public static byte[] Payload59 = [];
    }

    internal struct ByteTable596
    {
        public static byte[] Data59 = [];
    }

    internal struct ByteTable597
    {
        public static byte[] aacr = [];
    }

    internal struct ByteTable603
    {
        public static byte[] Bytes60 = [];
    }

    internal struct ByteTable604
    {
        public static byte[] Table60Bytes = [];
    }

    internal struct ByteTable605
    {
        public static byte[] Payload60 = [];
    }

    internal struct ByteTable606
    {
        public static byte[] Data60 = [];
    }

    internal struct ByteTable607
    {
        public static byte[] aact = [];
    }

    internal struct ByteTable613
    {
        public static byte[] Bytes61 = [];
    }

    internal struct ByteTable614
    {
        public static byte[] Table61Bytes = [];
    }

    internal struct ByteTable615
    {
        public static byte[] Payload61 = [];
    }

    internal struct ByteTable616
    {
        public static byte[] Data61 = [];
    }

    internal struct ByteTable617
    {
        public static byte[] Data61 = [];
    }

    internal struct ByteTable623
    {
        public static byte[] Bytes62 = [];
    }

    internal struct ByteTable624
    {
        public static byte[] Table62Bytes = [];
    }

    internal struct ByteTable625
    {
        public static byte[] Data62 = [];
    }

    internal struct ByteTable626
    {
        public static byte[] Data62 = [];
    }

    internal struct ByteTable632
    {
        public static byte[] Bytes63 = [];
    }

    internal struct ByteTable633
    {
        public static byte[] Table63Bytes = [];
    }

    internal struct ByteTable634
    {
        public static byte[] Data63 = [];
    }

    internal struct ByteTable635
    {
        public static byte[] Data63 = [];
    }

    internal struct ByteTable642
    {
        public static byte[] Bytes64 = [];
    }

    internal struct ByteTable643
    {
        public static byte[] Table64Bytes = [];
    }

    internal struct ByteTable644
    {
        public static byte[] Data64 = [];
    }

    internal struct ByteTable645
    {
        public static byte[] Data64 = [];
    }

    internal struct ByteTable652
    {
        public static byte[] Bytes65 = [];
    }

    internal struct ByteTable653
    {
        public static byte[] Table65Bytes = [];
    }

    internal struct ByteTable654
    {
        public static byte[] Data65 = [];
    }

    internal struct ByteTable655
    {
        public static byte[] aadd = [];
    }

    internal struct ByteTable662
    {
        public static byte[] Bytes66 = [];
    }

    internal struct ByteTable663
    {
        public static byte[] Table66Bytes = [];
    }

    internal struct ByteTable664
    {
        public static byte[] Data66 = [];
    }

    internal struct ByteTable665
    {
        public static byte[] Data66 = [];
    }

    internal struct ByteTable672
    {
        public static byte[] Bytes67 = [];
    }

    internal struct ByteTable673
    {
        public static byte[] Data67 = [];
    }

    internal struct ByteTable674
    {
        public static byte[] Data67 = [];
    }

    internal struct ByteTable682
    {
        public static byte[] Bytes68 = [];
    }

    internal struct ByteTable683
    {
        public static byte[] Data68 = [];
    }

    internal struct ByteTable684
    {
        public static byte[] Data68 = [];
    }

    internal struct ByteTable692
    {
        public static byte[] Bytes69 = [];
    }

    internal struct ByteTable693
    {
        public static byte[] Bytes01 = [];
    }

    internal struct ByteTable694
    {
        public static byte[] Data69 = [];
    }

    internal struct ByteTable1601
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1602
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1603
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1604
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1605
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1606
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1607
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1608
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1609
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1610
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1611
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1612
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1613
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1614
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1615
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1616
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1617
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1618
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1619
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1620
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1621
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1622
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1623
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1624
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1625
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1626
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1627
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1628
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1629
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1630
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1631
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1632
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1633
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1634
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1635
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1636
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1637
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1638
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1639
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1640
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1641
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1642
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1643
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1644
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1645
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1646
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1647
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1648
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1649
    {
        public static byte[] udp = [];
    }

    internal struct ByteTable1650
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1651
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable1652
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3201
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3202
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3203
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3204
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3205
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3206
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3207
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3208
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3209
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3210
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3211
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable3212
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable4801
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable4802
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable4803
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable4804
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable4805
    {
        public static byte[] Bytes = [];
    }

    internal struct ByteTable4806
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob01
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob02
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob03
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob04
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob64
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob65
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob66
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob67
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob68
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlob69
    {
        public static byte[] Bytes = [];
    }

    internal struct ConstantBlock02
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock013
    {
        public static byte[] BlockData01 = [];
    }

    internal struct ConstantBlock13
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock14
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock15
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock16
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock17
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock18
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock19
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock20
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock21
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock22
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock023
    {
        public static byte[] aail = [];
    }

    internal struct ConstantBlock23
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock24
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock25
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock26
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock27
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock28
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock29
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock30
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock31
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock32
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock033
    {
        public static byte[] aain = [];
    }

    internal struct ConstantBlock33
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock34
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock35
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock36
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock37
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock38
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock39
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock40
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock41
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock42
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock043
    {
        public static byte[] BlockData04 = [];
    }

    internal struct ConstantBlock43
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock44
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock45
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock46
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock47
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock48
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock49
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock50
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock51
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock52
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock053
    {
        public static byte[] BlockData05 = [];
    }

    internal struct ConstantBlock53
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock54
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock55
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock56
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock57
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock58
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock59
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock60
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock61
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock62
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock063
    {
        public static byte[] aait = [];
    }

    internal struct ConstantBlock63
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock64
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock65
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock66
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock67
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock68
    {
        public static byte[] Data = [];
    }

    internal struct ConstantBlock073
    {
        public static byte[] BlockData07 = [];
    }

    internal struct ConstantBlock083
    {
        public static byte[] BlockData08 = [];
    }

    internal struct ConstantBlock093
    {
        public static byte[] BlockData09 = [];
    }

    internal struct ConstantBlock103
    {
        public static byte[] BlockData10 = [];
    }

    internal struct ConstantBlock113
    {
        public static byte[] BlockData11 = [];
    }

    internal struct ConstantBlock123
    {
        public static byte[] BlockData12 = [];
    }

    internal struct ConstantBlock133
    {
        public static byte[] BlockData13 = [];
    }

    internal struct ConstantBlock143
    {
        public static byte[] BlockData14 = [];
    }

    internal struct ConstantBlock153
    {
        public static byte[] BlockData15 = [];
    }

    internal struct ConstantBlock163
    {
        public static byte[] BlockData16 = [];
    }

    internal struct ConstantBlock173
    {
        public static byte[] BlockData17 = [];
    }

    internal struct ConstantTable01
    {
        public static byte[] Values01 = [];
    }

    internal struct ConstantTable02
    {
        public static byte[] Values02 = [];
    }

    internal struct ConstantTable03
    {
        public static byte[] Values03 = [];
    }

    internal struct ConstantTable04
    {
        public static byte[] Values04 = [];
    }

    internal struct ConstantTable05
    {
        public static byte[] Values05 = [];
    }

    internal struct ConstantTable06
    {
        public static byte[] Values06 = [];
    }

    internal struct ConstantTable07
    {
        public static byte[] Values07 = [];
    }

    internal struct ConstantTable08
    {
        public static byte[] Values08 = [];
    }

    internal struct ConstantTable09
    {
        public static byte[] Values09 = [];
    }

    internal struct ConstantTable10
    {
        public static byte[] Values10 = [];
    }

    internal struct ConstantTable11
    {
        public static byte[] Values11 = [];
    }

    internal struct ConstantTable12
    {
        public static byte[] Values12 = [];
    }

    internal struct ConstantTable13
    {
        public static byte[] Values13 = [];
    }

    internal struct ConstantTable14
    {
        public static byte[] Values14 = [];
    }

    internal struct ConstantTable15
    {
        public static byte[] Values15 = [];
    }

    internal struct ConstantTable16
    {
        public static byte[] Values16 = [];
    }

    internal struct ConstantTable17
    {
        public static byte[] Values17 = [];
    }

    internal struct ConstantTable18
    {
        public static byte[] Values18 = [];
    }

    internal struct ConstantTable19
    {
        public static byte[] Values19 = [];
    }

    internal struct ConstantTable20
    {
        public static byte[] Values20 = [];
    }

    internal struct ConstantTable21
    {
        public static byte[] Values21 = [];
    }

    internal struct ConstantTable22
    {
        public static byte[] Values22 = [];
    }

    internal struct ConstantTable23
    {
        public static byte[] Values23 = [];
    }

    internal struct ConstantTable24
    {
        public static byte[] Values24 = [];
    }

    internal struct ConstantTable25
    {
        public static byte[] Values25 = [];
    }

    internal struct ConstantTable26
    {
        public static byte[] Values26 = [];
    }

    internal struct ConstantTable27
    {
        public static byte[] Values27 = [];
    }

    internal struct ConstantTable28
    {
        public static byte[] Values28 = [];
    }

    internal struct ConstantTable29
    {
        public static byte[] Values29 = [];
    }

    internal struct ConstantTable30
    {
        public static byte[] Values30 = [];
    }

    internal struct ConstantTable31
    {
        public static byte[] Values31 = [];
    }

    internal struct ConstantTable32
    {
        public static byte[] Values32 = [];
    }

    internal struct ConstantTable33
    {
        public static byte[] Values33 = [];
    }

    internal struct ConstantTable34
    {
        public static byte[] Values34 = [];
    }

    internal struct ConstantTable35
    {
        public static byte[] Values35 = [];
    }

    internal struct ConstantTable36
    {
        public static byte[] Values36 = [];
    }

    internal struct ConstantTable37
    {
        public static byte[] Values37 = [];
    }

    internal struct ConstantTable38
    {
        public static byte[] Values38 = [];
    }

    internal struct ConstantTable39
    {
        public static byte[] Values39 = [];
    }

    internal struct ConstantTable40
    {
        public static byte[] Values40 = [];
    }

    internal struct ConstantTable41
    {
        public static byte[] Values41 = [];
    }

    internal struct ConstantTable42
    {
        public static byte[] Values42 = [];
    }

    internal struct ConstantTable43
    {
        public static byte[] Values43 = [];
    }

    internal struct ConstantTable44
    {
        public static byte[] Values44 = [];
    }

    internal struct ConstantTable45
    {
        public static byte[] Values45 = [];
    }

    internal struct ConstantTable46
    {
        public static byte[] Values46 = [];
    }

    internal struct ConstantTable47
    {
        public static byte[] Values47 = [];
    }

    internal struct ConstantTable48
    {
        public static byte[] Values48 = [];
    }

    internal struct ConstantTable49
    {
        public static byte[] Values49 = [];
    }

    internal struct ConstantTable50
    {
        public static byte[] Values50 = [];
    }

    internal struct ConstantTable51
    {
        public static byte[] Values51 = [];
    }

    internal struct ConstantTable52
    {
        public static byte[] Values52 = [];
    }

    internal struct ConstantTable53
    {
        public static byte[] Values53 = [];
    }

    internal struct ConstantTable54
    {
        public static byte[] Values54 = [];
    }

    internal struct ConstantTable55
    {
        public static byte[] Values55 = [];
    }

    internal struct ConstantTable56
    {
        public static byte[] Values56 = [];
    }

    internal struct ConstantTable57
    {
        public static byte[] Values57 = [];
    }

    internal struct ConstantTable58
    {
        public static byte[] Values58 = [];
    }

    internal struct ConstantTable59
    {
        public static byte[] Values59 = [];
    }

    internal struct ConstantTable60
    {
        public static byte[] Values60 = [];
    }

    internal struct ConstantTable61
    {
        public static byte[] Values61 = [];
    }

    internal struct ConstantTable62
    {
        public static byte[] Values62 = [];
    }

    internal struct ConstantTable63
    {
        public static byte[] Values63 = [];
    }

    internal struct ConstantTable64
    {
        public static byte[] Values64 = [];
    }

    internal struct DataBlock02
    {
        public static byte[] Bytes02 = [];
    }

    internal struct DataBlock03
    {
        public static byte[] Bytes03 = [];
    }

    internal struct DataBlock04
    {
        public static byte[] Bytes04 = [];
    }

    internal struct DataBlock11
    {
        public static byte[] Bytes11 = [];
    }

    internal struct DataBlock12
    {
        public static byte[] Bytes12 = [];
    }

    internal struct DataBlock13
    {
        public static byte[] Bytes13 = [];
    }

    internal struct DataBlock14
    {
        public static byte[] Bytes14 = [];
    }

    internal struct DataBlock014
    {
        public static byte[] Bytes01 = [];
    }

    internal struct DataBlock015
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock16
    {
        public static byte[] Bytes16 = [];
    }

    internal struct DataBlock016
    {
        public static byte[] Payload01 = [];
    }

    internal struct DataBlock017
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock18
    {
        public static byte[] Bytes18 = [];
    }

    internal struct DataBlock018
    {
        public static byte[] Payload01 = [];
    }

    internal struct DataBlock19
    {
        public static byte[] Bytes19 = [];
    }

    internal struct DataBlock019
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock20
    {
        public static byte[] Bytes20 = [];
    }

    internal struct DataBlock21
    {
        public static byte[] Bytes21 = [];
    }

    internal struct DataBlock22
    {
        public static byte[] Bytes22 = [];
    }

    internal struct DataBlock022
    {
        public static byte[] Bytes02 = [];
    }

    internal struct DataBlock23
    {
        public static byte[] Bytes23 = [];
    }

    internal struct DataBlock023
    {
        public static byte[] Block02Data = [];
    }

    internal struct DataBlock24
    {
        public static byte[] Bytes24 = [];
    }

    internal struct DataBlock25
    {
        public static byte[] Bytes25 = [];
    }

    internal struct DataBlock025
    {
        public static byte[] Bytes02 = [];
    }

    internal struct DataBlock26
    {
        public static byte[] Bytes26 = [];
    }

    internal struct DataBlock27
    {
        public static byte[] Bytes27 = [];
    }

    internal struct DataBlock027
    {
        public static byte[] Values02 = [];
    }

    internal struct DataBlock28
    {
        public static byte[] Bytes28 = [];
    }

    internal struct DataBlock028
    {
        public static byte[] Bytes02 = [];
    }

    internal struct DataBlock29
    {
        public static byte[] Bytes29 = [];
    }

    internal struct DataBlock029
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock30
    {
        public static byte[] Bytes30 = [];
    }

    internal struct DataBlock31
    {
        public static byte[] Bytes31 = [];
    }

    internal struct DataBlock32
    {
        public static byte[] Bytes32 = [];
    }

    internal struct DataBlock032
    {
        public static byte[] Bytes03 = [];
    }

    internal struct DataBlock33
    {
        public static byte[] Bytes33 = [];
    }

    internal struct DataBlock033
    {
        public static byte[] Block03Data = [];
    }

    internal struct DataBlock34
    {
        public static byte[] Bytes34 = [];
    }

    internal struct DataBlock35
    {
        public static byte[] Bytes35 = [];
    }

    internal struct DataBlock36
    {
        public static byte[] Bytes36 = [];
    }

    internal struct DataBlock037
    {
        public static byte[] Values03 = [];
    }

    internal struct DataBlock38
    {
        public static byte[] Bytes38 = [];
    }

    internal struct DataBlock038
    {
        public static byte[] Bytes03 = [];
    }

    internal struct DataBlock39
    {
        public static byte[] Bytes39 = [];
    }

    internal struct DataBlock039
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock042
    {
        public static byte[] Bytes04 = [];
    }

    internal struct DataBlock043
    {
        public static byte[] Block04Data = [];
    }

    internal struct DataBlock045
    {
        public static byte[] Bytes04 = [];
    }

    internal struct DataBlock46
    {
        public static byte[] Bytes46 = [];
    }

    internal struct DataBlock47
    {
        public static byte[] Bytes47 = [];
    }

    internal struct DataBlock047
    {
        public static byte[] Values04 = [];
    }

    internal struct DataBlock48
    {
        public static byte[] Bytes48 = [];
    }

    internal struct DataBlock048
    {
        public static byte[] Bytes04 = [];
    }

    internal struct DataBlock49
    {
        public static byte[] Bytes49 = [];
    }

    internal struct DataBlock049
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock50
    {
        public static byte[] Bytes50 = [];
    }

    internal struct DataBlock51
    {
        public static byte[] Bytes51 = [];
    }

    internal struct DataBlock052
    {
        public static byte[] Bytes05 = [];
    }

    internal struct DataBlock053
    {
        public static byte[] Block05Data = [];
    }

    internal struct DataBlock055
    {
        public static byte[] Bytes05 = [];
    }

    internal struct DataBlock057
    {
        public static byte[] Values05 = [];
    }

    internal struct DataBlock58
    {
        public static byte[] Bytes58 = [];
    }

    internal struct DataBlock058
    {
        public static byte[] Bytes05 = [];
    }

    internal struct DataBlock59
    {
        public static byte[] Bytes59 = [];
    }

    internal struct DataBlock059
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock60
    {
        public static byte[] Bytes60 = [];
    }

    internal struct DataBlock61
    {
        public static byte[] Bytes61 = [];
    }

    internal struct DataBlock062
    {
        public static byte[] Bytes06 = [];
    }

    internal struct DataBlock63
    {
        public static byte[] Bytes63 = [];
    }

    internal struct DataBlock063
    {
        public static byte[] Block06Data = [];
    }

    internal struct DataBlock65
    {
        public static byte[] Bytes65 = [];
    }

    internal struct DataBlock66
    {
        public static byte[] Bytes66 = [];
    }

    internal struct DataBlock67
    {
        public static byte[] Bytes67 = [];
    }

    internal struct DataBlock067
    {
        public static byte[] Values06 = [];
    }

    internal struct DataBlock68
    {
        public static byte[] Bytes68 = [];
    }

    internal struct DataBlock068
    {
        public static byte[] Bytes06 = [];
    }

    internal struct DataBlock69
    {
        public static byte[] Bytes69 = [];
    }

    internal struct DataBlock069
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock072
    {
        public static byte[] Bytes07 = [];
    }

    internal struct DataBlock073
    {
        public static byte[] Block07Data = [];
    }

    internal struct DataBlock077
    {
        public static byte[] Values07 = [];
    }

    internal struct DataBlock078
    {
        public static byte[] Bytes07 = [];
    }

    internal struct DataBlock079
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock082
    {
        public static byte[] Bytes08 = [];
    }

    internal struct DataBlock083
    {
        public static byte[] Block08Data = [];
    }

    internal struct DataBlock087
    {
        public static byte[] Values08 = [];
    }

    internal struct DataBlock088
    {
        public static byte[] Bytes08 = [];
    }

    internal struct DataBlock089
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock092
    {
        public static byte[] Bytes09 = [];
    }

    internal struct DataBlock093
    {
        public static byte[] Block09Data = [];
    }

    internal struct DataBlock097
    {
        public static byte[] Values09 = [];
    }

    internal struct DataBlock098
    {
        public static byte[] Bytes09 = [];
    }

    internal struct DataBlock099
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock102
    {
        public static byte[] Bytes10 = [];
    }

    internal struct DataBlock103
    {
        public static byte[] Block10Data = [];
    }

    internal struct DataBlock107
    {
        public static byte[] Values10 = [];
    }

    internal struct DataBlock108
    {
        public static byte[] Bytes10 = [];
    }

    internal struct DataBlock109
    {
        public static byte[] use = [];
    }

    internal struct DataBlock0112
    {
        public static byte[] Bytes01 = [];
    }

    internal struct DataBlock112
    {
        public static byte[] Bytes11 = [];
    }

    internal struct DataBlock0113
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock113
    {
        public static byte[] Block11Data = [];
    }

    internal struct DataBlock117
    {
        public static byte[] Values11 = [];
    }

    internal struct DataBlock118
    {
        public static byte[] Bytes11 = [];
    }

    internal struct DataBlock119
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock122
    {
        public static byte[] Bytes12 = [];
    }

    internal struct DataBlock123
    {
        public static byte[] Block12Data = [];
    }

    internal struct DataBlock127
    {
        public static byte[] Values12 = [];
    }

    internal struct DataBlock128
    {
        public static byte[] Bytes12 = [];
    }

    internal struct DataBlock129
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock133
    {
        public static byte[] Block13Data = [];
    }

    internal struct DataBlock137
    {
        public static byte[] Values13 = [];
    }

    internal struct DataBlock138
    {
        public static byte[] Bytes13 = [];
    }

    internal struct DataBlock139
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock143
    {
        public static byte[] Block14Data = [];
    }

    internal struct DataBlock147
    {
        public static byte[] Values14 = [];
    }

    internal struct DataBlock148
    {
        public static byte[] Bytes14 = [];
    }

    internal struct DataBlock149
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock153
    {
        public static byte[] Block15Data = [];
    }

    internal struct DataBlock157
    {
        public static byte[] Values15 = [];
    }

    internal struct DataBlock158
    {
        public static byte[] Bytes15 = [];
    }

    internal struct DataBlock159
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock163
    {
        public static byte[] Block16Data = [];
    }

    internal struct DataBlock167
    {
        public static byte[] Values16 = [];
    }

    internal struct DataBlock168
    {
        public static byte[] Bytes16 = [];
    }

    internal struct DataBlock169
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock173
    {
        public static byte[] Block17Data = [];
    }

    internal struct DataBlock177
    {
        public static byte[] Values17 = [];
    }

    internal struct DataBlock178
    {
        public static byte[] Bytes17 = [];
    }

    internal struct DataBlock179
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock183
    {
        public static byte[] Block18Data = [];
    }

    internal struct DataBlock185
    {
        public static byte[] Bytes18 = [];
    }

    internal struct DataBlock187
    {
        public static byte[] Values18 = [];
    }

    internal struct DataBlock188
    {
        public static byte[] Bytes18 = [];
    }

    internal struct DataBlock189
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock193
    {
        public static byte[] Block19Data = [];
    }

    internal struct DataBlock195
    {
        public static byte[] Bytes19 = [];
    }

    internal struct DataBlock197
    {
        public static byte[] Values19 = [];
    }

    internal struct DataBlock198
    {
        public static byte[] Bytes19 = [];
    }

    internal struct DataBlock199
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock203
    {
        public static byte[] Block20Data = [];
    }

    internal struct DataBlock205
    {
        public static byte[] Bytes20 = [];
    }

    internal struct DataBlock207
    {
        public static byte[] Values20 = [];
    }

    internal struct DataBlock208
    {
        public static byte[] Bytes20 = [];
    }

    internal struct DataBlock209
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock0210
    {
        public static byte[] Payload02 = [];
    }

    internal struct DataBlock0211
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0212
    {
        public static byte[] Bytes02 = [];
    }

    internal struct DataBlock213
    {
        public static byte[] Block21Data = [];
    }

    internal struct DataBlock0213
    {
        public static byte[] Payload02 = [];
    }

    internal struct DataBlock0214
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock215
    {
        public static byte[] Bytes21 = [];
    }

    internal struct DataBlock0217
    {
        public static byte[] Bytes02 = [];
    }

    internal struct DataBlock217
    {
        public static byte[] Values21 = [];
    }

    internal struct DataBlock0218
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock218
    {
        public static byte[] Bytes21 = [];
    }

    internal struct DataBlock219
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock223
    {
        public static byte[] Block22Data = [];
    }

    internal struct DataBlock225
    {
        public static byte[] Bytes22 = [];
    }

    internal struct DataBlock227
    {
        public static byte[] Values22 = [];
    }

    internal struct DataBlock228
    {
        public static byte[] Bytes22 = [];
    }

    internal struct DataBlock229
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock233
    {
        public static byte[] Block23Data = [];
    }

    internal struct DataBlock235
    {
        public static byte[] Bytes23 = [];
    }

    internal struct DataBlock237
    {
        public static byte[] Values23 = [];
    }

    internal struct DataBlock238
    {
        public static byte[] Bytes23 = [];
    }

    internal struct DataBlock239
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock243
    {
        public static byte[] Block24Data = [];
    }

    internal struct DataBlock245
    {
        public static byte[] Bytes24 = [];
    }

    internal struct DataBlock247
    {
        public static byte[] Values24 = [];
    }

    internal struct DataBlock248
    {
        public static byte[] Bytes24 = [];
    }

    internal struct DataBlock249
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock253
    {
        public static byte[] Block25Data = [];
    }

    internal struct DataBlock255
    {
        public static byte[] Bytes25 = [];
    }

    internal struct DataBlock257
    {
        public static byte[] Values25 = [];
    }

    internal struct DataBlock258
    {
        public static byte[] Bytes25 = [];
    }

    internal struct DataBlock259
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock263
    {
        public static byte[] Block26Data = [];
    }

    internal struct DataBlock265
    {
        public static byte[] Bytes26 = [];
    }

    internal struct DataBlock267
    {
        public static byte[] Values26 = [];
    }

    internal struct DataBlock268
    {
        public static byte[] Bytes26 = [];
    }

    internal struct DataBlock269
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock273
    {
        public static byte[] Block27Data = [];
    }

    internal struct DataBlock275
    {
        public static byte[] Bytes27 = [];
    }

    internal struct DataBlock277
    {
        public static byte[] Values27 = [];
    }

    internal struct DataBlock278
    {
        public static byte[] Bytes27 = [];
    }

    internal struct DataBlock279
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock283
    {
        public static byte[] Block28Data = [];
    }

    internal struct DataBlock285
    {
        public static byte[] Bytes28 = [];
    }

    internal struct DataBlock287
    {
        public static byte[] Values28 = [];
    }

    internal struct DataBlock288
    {
        public static byte[] Bytes28 = [];
    }

    internal struct DataBlock289
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock293
    {
        public static byte[] Block29Data = [];
    }

    internal struct DataBlock295
    {
        public static byte[] Bytes29 = [];
    }

    internal struct DataBlock297
    {
        public static byte[] Values29 = [];
    }

    internal struct DataBlock298
    {
        public static byte[] Bytes29 = [];
    }

    internal struct DataBlock299
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock303
    {
        public static byte[] Block30Data = [];
    }

    internal struct DataBlock305
    {
        public static byte[] Bytes30 = [];
    }

    internal struct DataBlock307
    {
        public static byte[] Values30 = [];
    }

    internal struct DataBlock308
    {
        public static byte[] Bytes30 = [];
    }

    internal struct DataBlock309
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock0310
    {
        public static byte[] Payload03 = [];
    }

    internal struct DataBlock0311
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0312
    {
        public static byte[] Bytes03 = [];
    }

    internal struct DataBlock313
    {
        public static byte[] Block31Data = [];
    }

    internal struct DataBlock0313
    {
        public static byte[] Payload03 = [];
    }

    internal struct DataBlock0314
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock315
    {
        public static byte[] Bytes31 = [];
    }

    internal struct DataBlock0317
    {
        public static byte[] aadr = [];
    }

    internal struct DataBlock317
    {
        public static byte[] Values31 = [];
    }

    internal struct DataBlock0318
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock318
    {
        public static byte[] Bytes31 = [];
    }

    internal struct DataBlock319
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock323
    {
        public static byte[] Block32Data = [];
    }

    internal struct DataBlock327
    {
        public static byte[] Values32 = [];
    }

    internal struct DataBlock328
    {
        public static byte[] Bytes32 = [];
    }

    internal struct DataBlock329
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock333
    {
        public static byte[] Block33Data = [];
    }

    internal struct DataBlock337
    {
        public static byte[] Values33 = [];
    }

    internal struct DataBlock338
    {
        public static byte[] Bytes33 = [];
    }

    internal struct DataBlock339
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock343
    {
        public static byte[] Block34Data = [];
    }

    internal struct DataBlock347
    {
        public static byte[] Values34 = [];
    }

    internal struct DataBlock348
    {
        public static byte[] Bytes34 = [];
    }

    internal struct DataBlock349
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock353
    {
        public static byte[] Block35Data = [];
    }

    internal struct DataBlock357
    {
        public static byte[] Values35 = [];
    }

    internal struct DataBlock358
    {
        public static byte[] Bytes35 = [];
    }

    internal struct DataBlock359
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock363
    {
        public static byte[] Block36Data = [];
    }

    internal struct DataBlock367
    {
        public static byte[] Values36 = [];
    }

    internal struct DataBlock368
    {
        public static byte[] Bytes36 = [];
    }

    internal struct DataBlock369
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock373
    {
        public static byte[] Block37Data = [];
    }

    internal struct DataBlock377
    {
        public static byte[] Values37 = [];
    }

    internal struct DataBlock378
    {
        public static byte[] Bytes37 = [];
    }

    internal struct DataBlock379
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock383
    {
        public static byte[] Block38Data = [];
    }

    internal struct DataBlock385
    {
        public static byte[] Bytes38 = [];
    }

    internal struct DataBlock387
    {
        public static byte[] Values38 = [];
    }

    internal struct DataBlock388
    {
        public static byte[] Bytes38 = [];
    }

    internal struct DataBlock389
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock393
    {
        public static byte[] Block39Data = [];
    }

    internal struct DataBlock397
    {
        public static byte[] Values39 = [];
    }

    internal struct DataBlock398
    {
        public static byte[] Bytes39 = [];
    }

    internal struct DataBlock399
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock403
    {
        public static byte[] Block40Data = [];
    }

    internal struct DataBlock405
    {
        public static byte[] Bytes40 = [];
    }

    internal struct DataBlock407
    {
        public static byte[] Values40 = [];
    }

    internal struct DataBlock408
    {
        public static byte[] Bytes40 = [];
    }

    internal struct DataBlock409
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock0410
    {
        public static byte[] Payload04 = [];
    }

    internal struct DataBlock0411
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0412
    {
        public static byte[] Bytes04 = [];
    }

    internal struct DataBlock413
    {
        public static byte[] Block41Data = [];
    }

    internal struct DataBlock0413
    {
        public static byte[] Payload04 = [];
    }

    internal struct DataBlock0414
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock415
    {
        public static byte[] Bytes41 = [];
    }

    internal struct DataBlock0417
    {
        public static byte[] Bytes04 = [];
    }

    internal struct DataBlock417
    {
        public static byte[] Values41 = [];
    }

    internal struct DataBlock0418
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock418
    {
        public static byte[] Bytes41 = [];
    }

    internal struct DataBlock419
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock423
    {
        public static byte[] Block42Data = [];
    }

    internal struct DataBlock425
    {
        public static byte[] Bytes42 = [];
    }

    internal struct DataBlock427
    {
        public static byte[] Values42 = [];
    }

    internal struct DataBlock428
    {
        public static byte[] Bytes42 = [];
    }

    internal struct DataBlock429
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock433
    {
        public static byte[] Block43Data = [];
    }

    internal struct DataBlock435
    {
        public static byte[] Bytes43 = [];
    }

    internal struct DataBlock437
    {
        public static byte[] Values43 = [];
    }

    internal struct DataBlock438
    {
        public static byte[] Bytes43 = [];
    }

    internal struct DataBlock439
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock443
    {
        public static byte[] Block44Data = [];
    }

    internal struct DataBlock445
    {
        public static byte[] Bytes44 = [];
    }

    internal struct DataBlock447
    {
        public static byte[] Values44 = [];
    }

    internal struct DataBlock448
    {
        public static byte[] Bytes44 = [];
    }

    internal struct DataBlock449
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock453
    {
        public static byte[] Block45Data = [];
    }

    internal struct DataBlock457
    {
        public static byte[] Values45 = [];
    }

    internal struct DataBlock458
    {
        public static byte[] Bytes45 = [];
    }

    internal struct DataBlock459
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock463
    {
        public static byte[] Block46Data = [];
    }

    internal struct DataBlock467
    {
        public static byte[] Values46 = [];
    }

    internal struct DataBlock468
    {
        public static byte[] Bytes46 = [];
    }

    internal struct DataBlock469
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock473
    {
        public static byte[] Block47Data = [];
    }

    internal struct DataBlock477
    {
        public static byte[] Values47 = [];
    }

    internal struct DataBlock478
    {
        public static byte[] Bytes47 = [];
    }

    internal struct DataBlock479
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock483
    {
        public static byte[] Block48Data = [];
    }

    internal struct DataBlock487
    {
        public static byte[] Values48 = [];
    }

    internal struct DataBlock488
    {
        public static byte[] Bytes48 = [];
    }

    internal struct DataBlock489
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock493
    {
        public static byte[] Block49Data = [];
    }

    internal struct DataBlock497
    {
        public static byte[] Values49 = [];
    }

    internal struct DataBlock498
    {
        public static byte[] Bytes49 = [];
    }

    internal struct DataBlock499
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock503
    {
        public static byte[] Block50Data = [];
    }

    internal struct DataBlock507
    {
        public static byte[] Values50 = [];
    }

    internal struct DataBlock508
    {
        public static byte[] Bytes50 = [];
    }

    internal struct DataBlock509
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock0510
    {
        public static byte[] Payload05 = [];
    }

    internal struct DataBlock0511
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0512
    {
        public static byte[] Bytes05 = [];
    }

    internal struct DataBlock513
    {
        public static byte[] Block51Data = [];
    }

    internal struct DataBlock0513
    {
        public static byte[] Payload05 = [];
    }

    internal struct DataBlock0514
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock0517
    {
        public static byte[] Bytes05 = [];
    }

    internal struct DataBlock517
    {
        public static byte[] Values51 = [];
    }

    internal struct DataBlock0518
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock518
    {
        public static byte[] Bytes51 = [];
    }

    internal struct DataBlock519
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock523
    {
        public static byte[] Block52Data = [];
    }

    internal struct DataBlock527
    {
        public static byte[] Values52 = [];
    }

    internal struct DataBlock528
    {
        public static byte[] Bytes52 = [];
    }

    internal struct DataBlock529
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock533
    {
        public static byte[] Block53Data = [];
    }

    internal struct DataBlock537
    {
        public static byte[] Values53 = [];
    }

    internal struct DataBlock538
    {
        public static byte[] Bytes53 = [];
    }

    internal struct DataBlock539
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock543
    {
        public static byte[] Block54Data = [];
    }

    internal struct DataBlock547
    {
        public static byte[] Values54 = [];
    }

    internal struct DataBlock548
    {
        public static byte[] Bytes54 = [];
    }

    internal struct DataBlock549
    {
        public static byte[] Table = [];
    }

    internal struct DataBlock553
    {
        public static byte[] Block55Data = [];
    }

    internal struct DataBlock557
    {
        public static byte[] Values55 = [];
    }

    internal struct DataBlock558
    {
        public static byte[] Bytes55 = [];
    }

    internal struct DataBlock563
    {
        public static byte[] Block56Data = [];
    }

    internal struct DataBlock567
    {
        public static byte[] Values56 = [];
    }

    internal struct DataBlock568
    {
        public static byte[] Bytes56 = [];
    }

    internal struct DataBlock573
    {
        public static byte[] Block57Data = [];
    }

    internal struct DataBlock577
    {
        public static byte[] uid = [];
    }

    internal struct DataBlock579
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock583
    {
        public static byte[] Block58Data = [];
    }

    internal struct DataBlock588
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock593
    {
        public static byte[] Block59Data = [];
    }

    internal struct DataBlock598
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock603
    {
        public static byte[] Block60Data = [];
    }

    internal struct DataBlock608
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0610
    {
        public static byte[] Payload06 = [];
    }

    internal struct DataBlock0611
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0612
    {
        public static byte[] Bytes06 = [];
    }

    internal struct DataBlock613
    {
        public static byte[] Block61Data = [];
    }

    internal struct DataBlock0614
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock0617
    {
        public static byte[] Bytes06 = [];
    }

    internal struct DataBlock0618
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock629
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock684
    {
        public static byte[] Bytes68 = [];
    }

    internal struct DataBlock0710
    {
        public static byte[] Payload07 = [];
    }

    internal struct DataBlock0711
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0712
    {
        public static byte[] Bytes07 = [];
    }

    internal struct DataBlock0714
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock0717
    {
        public static byte[] Bytes07 = [];
    }

    internal struct DataBlock0718
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock0810
    {
        public static byte[] Payload08 = [];
    }

    internal struct DataBlock0811
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0812
    {
        public static byte[] Bytes08 = [];
    }

    internal struct DataBlock0814
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock0817
    {
        public static byte[] Bytes08 = [];
    }

    internal struct DataBlock0818
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock0910
    {
        public static byte[] Payload09 = [];
    }

    internal struct DataBlock0911
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock0912
    {
        public static byte[] Bytes09 = [];
    }

    internal struct DataBlock0914
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock0917
    {
        public static byte[] Bytes09 = [];
    }

    internal struct DataBlock0918
    {
        public static byte[] Payload = [];
    }

    internal struct DataBlock1011
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1012
    {
        public static byte[] Bytes10 = [];
    }

    internal struct DataBlock1014
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1017
    {
        public static byte[] Bytes10 = [];
    }

    internal struct DataBlock1111
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1112
    {
        public static byte[] Bytes11 = [];
    }

    internal struct DataBlock1114
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1117
    {
        public static byte[] Bytes11 = [];
    }

    internal struct DataBlock1211
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1212
    {
        public static byte[] Bytes12 = [];
    }

    internal struct DataBlock1214
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1217
    {
        public static byte[] Bytes12 = [];
    }

    internal struct DataBlock1311
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1312
    {
        public static byte[] Bytes13 = [];
    }

    internal struct DataBlock1314
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1317
    {
        public static byte[] Bytes13 = [];
    }

    internal struct DataBlock1411
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1412
    {
        public static byte[] Bytes14 = [];
    }

    internal struct DataBlock1414
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1417
    {
        public static byte[] Bytes14 = [];
    }

    internal struct DataBlock1511
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1512
    {
        public static byte[] Bytes15 = [];
    }

    internal struct DataBlock1514
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1517
    {
        public static byte[] Bytes15 = [];
    }

    internal struct DataBlock1611
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1612
    {
        public static byte[] Bytes16 = [];
    }

    internal struct DataBlock1613
    {
        public static byte[] Payload16 = [];
    }

    internal struct DataBlock1614
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1617
    {
        public static byte[] Bytes16 = [];
    }

    internal struct DataBlock1711
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1712
    {
        public static byte[] Bytes17 = [];
    }

    internal struct DataBlock1713
    {
        public static byte[] Payload17 = [];
    }

    internal struct DataBlock1714
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1717
    {
        public static byte[] Bytes17 = [];
    }

    internal struct DataBlock1811
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1812
    {
        public static byte[] Bytes18 = [];
    }

    internal struct DataBlock1813
    {
        public static byte[] Payload18 = [];
    }

    internal struct DataBlock1814
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1817
    {
        public static byte[] Bytes18 = [];
    }

    internal struct DataBlock1911
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock1912
    {
        public static byte[] Bytes19 = [];
    }

    internal struct DataBlock1913
    {
        public static byte[] Payload19 = [];
    }

    internal struct DataBlock1914
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock1917
    {
        public static byte[] Bytes19 = [];
    }

    internal struct DataBlock2011
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2012
    {
        public static byte[] Bytes20 = [];
    }

    internal struct DataBlock2013
    {
        public static byte[] Payload20 = [];
    }

    internal struct DataBlock2014
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2017
    {
        public static byte[] Bytes20 = [];
    }

    internal struct DataBlock2111
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2112
    {
        public static byte[] Bytes21 = [];
    }

    internal struct DataBlock2114
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2117
    {
        public static byte[] Bytes21 = [];
    }

    internal struct DataBlock2211
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2212
    {
        public static byte[] Bytes22 = [];
    }

    internal struct DataBlock2214
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2217
    {
        public static byte[] Bytes22 = [];
    }

    internal struct DataBlock2311
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2312
    {
        public static byte[] Bytes23 = [];
    }

    internal struct DataBlock2314
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2317
    {
        public static byte[] Bytes23 = [];
    }

    internal struct DataBlock2411
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2412
    {
        public static byte[] Bytes24 = [];
    }

    internal struct DataBlock2414
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2417
    {
        public static byte[] Bytes24 = [];
    }

    internal struct DataBlock2511
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2512
    {
        public static byte[] Bytes25 = [];
    }

    internal struct DataBlock2514
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2517
    {
        public static byte[] Bytes25 = [];
    }

    internal struct DataBlock2611
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2612
    {
        public static byte[] Bytes26 = [];
    }

    internal struct DataBlock2614
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2617
    {
        public static byte[] Bytes26 = [];
    }

    internal struct DataBlock2711
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2712
    {
        public static byte[] Bytes27 = [];
    }

    internal struct DataBlock2714
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2717
    {
        public static byte[] Bytes27 = [];
    }

    internal struct DataBlock2811
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2812
    {
        public static byte[] Bytes28 = [];
    }

    internal struct DataBlock2814
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2817
    {
        public static byte[] Bytes28 = [];
    }

    internal struct DataBlock2911
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock2912
    {
        public static byte[] Bytes29 = [];
    }

    internal struct DataBlock2914
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock2917
    {
        public static byte[] Bytes29 = [];
    }

    internal struct DataBlock3011
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3012
    {
        public static byte[] Bytes30 = [];
    }

    internal struct DataBlock3014
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3017
    {
        public static byte[] Bytes30 = [];
    }

    internal struct DataBlock3111
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3112
    {
        public static byte[] Bytes31 = [];
    }

    internal struct DataBlock3114
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3117
    {
        public static byte[] Bytes31 = [];
    }

    internal struct DataBlock3211
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3212
    {
        public static byte[] Bytes32 = [];
    }

    internal struct DataBlock3214
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3217
    {
        public static byte[] Bytes32 = [];
    }

    internal struct DataBlock3311
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3312
    {
        public static byte[] Bytes33 = [];
    }

    internal struct DataBlock3314
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3317
    {
        public static byte[] Bytes33 = [];
    }

    internal struct DataBlock3411
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3412
    {
        public static byte[] Bytes34 = [];
    }

    internal struct DataBlock3414
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3417
    {
        public static byte[] Bytes34 = [];
    }

    internal struct DataBlock3511
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3512
    {
        public static byte[] Bytes35 = [];
    }

    internal struct DataBlock3514
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3517
    {
        public static byte[] Bytes35 = [];
    }

    internal struct DataBlock3611
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3612
    {
        public static byte[] Bytes36 = [];
    }

    internal struct DataBlock3614
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3616
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3617
    {
        public static byte[] Bytes36 = [];
    }

    internal struct DataBlock3711
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3712
    {
        public static byte[] Bytes37 = [];
    }

    internal struct DataBlock3714
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3716
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3717
    {
        public static byte[] aagh = [];
    }

    internal struct DataBlock3811
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3812
    {
        public static byte[] Bytes38 = [];
    }

    internal struct DataBlock3814
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3816
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3817
    {
        public static byte[] Bytes38 = [];
    }

    internal struct DataBlock3911
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3912
    {
        public static byte[] Bytes39 = [];
    }

    internal struct DataBlock3914
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock3916
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock3917
    {
        public static byte[] Bytes39 = [];
    }

    internal struct DataBlock4011
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4012
    {
        public static byte[] Bytes40 = [];
    }

    internal struct DataBlock4014
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4016
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4017
    {
        public static byte[] Bytes40 = [];
    }

    internal struct DataBlock4111
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4112
    {
        public static byte[] Bytes41 = [];
    }

    internal struct DataBlock4114
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4116
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4117
    {
        public static byte[] Bytes41 = [];
    }

    internal struct DataBlock4211
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4212
    {
        public static byte[] Bytes42 = [];
    }

    internal struct DataBlock4214
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4216
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4217
    {
        public static byte[] aagr = [];
    }

    internal struct DataBlock4311
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4312
    {
        public static byte[] Bytes43 = [];
    }

    internal struct DataBlock4314
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4316
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4317
    {
        public static byte[] Bytes43 = [];
    }

    internal struct DataBlock4411
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4412
    {
        public static byte[] Bytes44 = [];
    }

    internal struct DataBlock4414
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4416
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4417
    {
        public static byte[] Bytes44 = [];
    }

    internal struct DataBlock4511
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4512
    {
        public static byte[] Bytes45 = [];
    }

    internal struct DataBlock4514
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4516
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4517
    {
        public static byte[] Bytes45 = [];
    }

    internal struct DataBlock4611
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4612
    {
        public static byte[] Bytes46 = [];
    }

    internal struct DataBlock4614
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4616
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4617
    {
        public static byte[] Bytes46 = [];
    }

    internal struct DataBlock4711
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4712
    {
        public static byte[] Bytes47 = [];
    }

    internal struct DataBlock4714
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4716
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4717
    {
        public static byte[] Bytes47 = [];
    }

    internal struct DataBlock4811
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4812
    {
        public static byte[] Bytes48 = [];
    }

    internal struct DataBlock4814
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4816
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4817
    {
        public static byte[] Bytes48 = [];
    }

    internal struct DataBlock4911
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock4912
    {
        public static byte[] Bytes49 = [];
    }

    internal struct DataBlock4914
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock4917
    {
        public static byte[] Bytes49 = [];
    }

    internal struct DataBlock5011
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5012
    {
        public static byte[] Bytes50 = [];
    }

    internal struct DataBlock5014
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5017
    {
        public static byte[] Bytes50 = [];
    }

    internal struct DataBlock5111
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5112
    {
        public static byte[] Bytes51 = [];
    }

    internal struct DataBlock5114
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5117
    {
        public static byte[] Bytes51 = [];
    }

    internal struct DataBlock5211
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5212
    {
        public static byte[] Bytes52 = [];
    }

    internal struct DataBlock5214
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5217
    {
        public static byte[] Bytes52 = [];
    }

    internal struct DataBlock5311
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5312
    {
        public static byte[] Bytes53 = [];
    }

    internal struct DataBlock5314
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5317
    {
        public static byte[] Bytes53 = [];
    }

    internal struct DataBlock5411
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5412
    {
        public static byte[] Bytes54 = [];
    }

    internal struct DataBlock5414
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5417
    {
        public static byte[] Bytes54 = [];
    }

    internal struct DataBlock5510
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5511
    {
        public static byte[] Bytes55 = [];
    }

    internal struct DataBlock5513
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5516
    {
        public static byte[] Bytes55 = [];
    }

    internal struct DataBlock5610
    {
        public static byte[] Bytes = [];
    }

    internal struct DataBlock5611
    {
        public static byte[] Bytes56 = [];
    }

    internal struct DataBlock5613
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5616
    {
        public static byte[] Bytes56 = [];
    }

    internal struct DataBlock5712
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5715
    {
        public static byte[] Bytes57 = [];
    }

    internal struct DataBlock5811
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5814
    {
        public static byte[] Bytes58 = [];
    }

    internal struct DataBlock5911
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock5914
    {
        public static byte[] Bytes59 = [];
    }

    internal struct DataBlock6011
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock6014
    {
        public static byte[] Bytes60 = [];
    }

    internal struct DataBlock6110
    {
        public static byte[] Data = [];
    }

    internal struct DataBlock6113
    {
        public static byte[] aaid = [];
    }

    internal struct DataBlock6212
    {
        public static byte[] Bytes62 = [];
    }

    internal struct DataBlock6311
    {
        public static byte[] Bytes63 = [];
    }

    internal struct DataTable02
    {
        public static byte[] Values02 = [];
    }

    internal struct DataTable03
    {
        public static byte[] Values03 = [];
    }

    internal struct DataTable04
    {
        public static byte[] Values04 = [];
    }

    internal struct DataTable05
    {
        public static byte[] Values05 = [];
    }

    internal struct DataTable06
    {
        public static byte[] Values06 = [];
    }

    internal struct DataTable07
    {
        public static byte[] Values07 = [];
    }

    internal struct DataTable08
    {
        public static byte[] Values08 = [];
    }

    internal struct DataTable09
    {
        public static byte[] Values09 = [];
    }

    internal struct DataTable10
    {
        public static byte[] Values10 = [];
    }

    internal struct DataTable11
    {
        public static byte[] Values11 = [];
    }

    internal struct DataTable12
    {
        public static byte[] Values12 = [];
    }

    internal struct DataTable012
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable13
    {
        public static byte[] Values13 = [];
    }

    internal struct DataTable14
    {
        public static byte[] Values14 = [];
    }

    internal struct DataTable15
    {
        public static byte[] Values15 = [];
    }

    internal struct DataTable16
    {
        public static byte[] Values16 = [];
    }

    internal struct DataTable17
    {
        public static byte[] Values17 = [];
    }

    internal struct DataTable18
    {
        public static byte[] Values18 = [];
    }

    internal struct DataTable19
    {
        public static byte[] Values19 = [];
    }

    internal struct DataTable022
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable023
    {
        public static byte[] Values = [];
    }

    internal struct DataTable032
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable033
    {
        public static byte[] Values = [];
    }

    internal struct DataTable34
    {
        public static byte[] Values34 = [];
    }

    internal struct DataTable35
    {
        public static byte[] Values35 = [];
    }

    internal struct DataTable36
    {
        public static byte[] Values36 = [];
    }

    internal struct DataTable38
    {
        public static byte[] Values38 = [];
    }

    internal struct DataTable39
    {
        public static byte[] Values39 = [];
    }

    internal struct DataTable40
    {
        public static byte[] Values40 = [];
    }

    internal struct DataTable42
    {
        public static byte[] Values42 = [];
    }

    internal struct DataTable042
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable43
    {
        public static byte[] Values43 = [];
    }

    internal struct DataTable043
    {
        public static byte[] Values = [];
    }

    internal struct DataTable44
    {
        public static byte[] Values44 = [];
    }

    internal struct DataTable46
    {
        public static byte[] Values46 = [];
    }

    internal struct DataTable47
    {
        public static byte[] Values47 = [];
    }

    internal struct DataTable48
    {
        public static byte[] Values48 = [];
    }

    internal struct DataTable49
    {
        public static byte[] Values49 = [];
    }

    internal struct DataTable50
    {
        public static byte[] Values50 = [];
    }

    internal struct DataTable51
    {
        public static byte[] Values51 = [];
    }

    internal struct DataTable52
    {
        public static byte[] Values52 = [];
    }

    internal struct DataTable052
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable53
    {
        public static byte[] Values53 = [];
    }

    internal struct DataTable053
    {
        public static byte[] Values = [];
    }

    internal struct DataTable54
    {
        public static byte[] Values54 = [];
    }

    internal struct DataTable55
    {
        public static byte[] Values55 = [];
    }

    internal struct DataTable56
    {
        public static byte[] Values56 = [];
    }

    internal struct DataTable57
    {
        public static byte[] Values57 = [];
    }

    internal struct DataTable58
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable59
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable60
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable61
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable062
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable62
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable63
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable063
    {
        public static byte[] Values = [];
    }

    internal struct DataTable64
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable65
    {
        public static byte[] Values = [];
    }

    internal struct DataTable66
    {
        public static byte[] Values = [];
    }

    internal struct DataTable67
    {
        public static byte[] Values = [];
    }

    internal struct DataTable68
    {
        public static byte[] Values = [];
    }

    internal struct DataTable072
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable073
    {
        public static byte[] Values = [];
    }

    internal struct DataTable082
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable083
    {
        public static byte[] Values = [];
    }

    internal struct DataTable092
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable093
    {
        public static byte[] Values = [];
    }

    internal struct DataTable102
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable103
    {
        public static byte[] Values = [];
    }

    internal struct DataTable112
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable113
    {
        public static byte[] Values = [];
    }

    internal struct DataTable122
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable123
    {
        public static byte[] Values = [];
    }

    internal struct DataTable132
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable133
    {
        public static byte[] Values = [];
    }

    internal struct DataTable142
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable143
    {
        public static byte[] Values = [];
    }

    internal struct DataTable152
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable153
    {
        public static byte[] Values = [];
    }

    internal struct DataTable162
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable163
    {
        public static byte[] Values = [];
    }

    internal struct DataTable172
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable173
    {
        public static byte[] Values = [];
    }

    internal struct DataTable182
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable183
    {
        public static byte[] Values = [];
    }

    internal struct DataTable192
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable193
    {
        public static byte[] Values = [];
    }

    internal struct DataTable202
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable203
    {
        public static byte[] Values = [];
    }

    internal struct DataTable212
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable213
    {
        public static byte[] Values = [];
    }

    internal struct DataTable222
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable223
    {
        public static byte[] Values = [];
    }

    internal struct DataTable232
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable233
    {
        public static byte[] Values = [];
    }

    internal struct DataTable242
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable243
    {
        public static byte[] Values = [];
    }

    internal struct DataTable252
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable253
    {
        public static byte[] Values = [];
    }

    internal struct DataTable262
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable263
    {
        public static byte[] Values = [];
    }

    internal struct DataTable272
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable273
    {
        public static byte[] Values = [];
    }

    internal struct DataTable282
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable283
    {
        public static byte[] Values = [];
    }

    internal struct DataTable292
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable293
    {
        public static byte[] Values = [];
    }

    internal struct DataTable302
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable303
    {
        public static byte[] Values = [];
    }

    internal struct DataTable312
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable313
    {
        public static byte[] Values = [];
    }

    internal struct DataTable322
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable323
    {
        public static byte[] Values = [];
    }

    internal struct DataTable332
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable333
    {
        public static byte[] Values = [];
    }

    internal struct DataTable342
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable343
    {
        public static byte[] Values = [];
    }

    internal struct DataTable352
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable353
    {
        public static byte[] Values = [];
    }

    internal struct DataTable362
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable363
    {
        public static byte[] Values = [];
    }

    internal struct DataTable372
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable373
    {
        public static byte[] Values = [];
    }

    internal struct DataTable382
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable383
    {
        public static byte[] Values = [];
    }

    internal struct DataTable392
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable393
    {
        public static byte[] Values = [];
    }

    internal struct DataTable402
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable403
    {
        public static byte[] Values = [];
    }

    internal struct DataTable412
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable413
    {
        public static byte[] Values = [];
    }

    internal struct DataTable422
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable423
    {
        public static byte[] Values = [];
    }

    internal struct DataTable432
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable433
    {
        public static byte[] Values = [];
    }

    internal struct DataTable442
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable443
    {
        public static byte[] Values = [];
    }

    internal struct DataTable452
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable453
    {
        public static byte[] Values = [];
    }

    internal struct DataTable462
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable463
    {
        public static byte[] Values = [];
    }

    internal struct DataTable472
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable473
    {
        public static byte[] Values = [];
    }

    internal struct DataTable482
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable483
    {
        public static byte[] Values = [];
    }

    internal struct DataTable492
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable493
    {
        public static byte[] Values = [];
    }

    internal struct DataTable502
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable503
    {
        public static byte[] Values = [];
    }

    internal struct DataTable512
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable513
    {
        public static byte[] Values = [];
    }

    internal struct DataTable522
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable523
    {
        public static byte[] Values = [];
    }

    internal struct DataTable532
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable533
    {
        public static byte[] Values = [];
    }

    internal struct DataTable542
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable543
    {
        public static byte[] Values = [];
    }

    internal struct DataTable552
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable553
    {
        public static byte[] Values = [];
    }

    internal struct DataTable562
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable563
    {
        public static byte[] Values = [];
    }

    internal struct DataTable572
    {
        public static byte[] Bytes = [];
    }

    internal struct DataTable573
    {
        public static byte[] Values = [];
    }

    internal struct DataTable582
    {
        public static byte[] Values = [];
    }

    internal struct DataTable592
    {
        public static byte[] Values = [];
    }

    internal struct DataTable602
    {
        public static byte[] Values = [];
    }

    internal struct DataTable612
    {
        public static byte[] Values = [];
    }

    internal struct DataTable622
    {
        public static byte[] Values = [];
    }

    internal struct DataTable632
    {
        public static byte[] Values = [];
    }

    internal struct DataTable642
    {
        public static byte[] Values = [];
    }

    internal struct EmbeddedBlob48
    {
        public static byte[] Data48 = [];
    }

    internal struct EmbeddedBlob49
    {
        public static byte[] Data49 = [];
    }

    internal struct EmbeddedBlob50
    {
        public static byte[] Data50 = [];
    }

    internal struct EmbeddedBlob56
    {
        public static byte[] Data56 = [];
    }

    internal struct FixedBlob19
    {
        public static byte[] Data19 = [];
    }

    internal struct FixedBlob20
    {
        public static byte[] Data20 = [];
    }

    internal struct FixedBlob21
    {
        public static byte[] Data21 = [];
    }

    internal struct FixedBlob22
    {
        public static byte[] Data22 = [];
    }

    internal struct FixedBlob23
    {
        public static byte[] Data23 = [];
    }

    internal struct FixedBlob24
    {
        public static byte[] Data24 = [];
    }

    internal struct FixedBlob25
    {
        public static byte[] Data25 = [];
    }

    internal struct FixedBlob26
    {
        public static byte[] Data26 = [];
    }

    internal struct FixedBlob27
    {
        public static byte[] Data27 = [];
    }

    internal struct FixedBlob28
    {
        public static byte[] Data28 = [];
    }

    internal struct FixedBlob29
    {
        public static byte[] Data29 = [];
    }

    internal struct FixedBlob30
    {
        public static byte[] Data30 = [];
    }

    internal struct FixedBlob31
    {
        public static byte[] Data31 = [];
    }

    internal struct FixedBlob32
    {
        public static byte[] Data32 = [];
    }

    internal struct FixedBlob33
    {
        public static byte[] Data33 = [];
    }

    internal struct FixedBlob34
    {
        public static byte[] Data34 = [];
    }

    internal struct FixedBlob35
    {
        public static byte[] Data35 = [];
    }

    internal struct FixedBlob36
    {
        public static byte[] Data36 = [];
    }

    internal struct FixedBlob37
    {
        public static byte[] Data37 = [];
    }

    internal struct FixedBlob38
    {
        public static byte[] Data38 = [];
    }

    internal struct FixedBlob39
    {
        public static byte[] Data39 = [];
    }

    internal struct FixedBlob40
    {
        public static byte[] Data40 = [];
    }

    internal struct FixedBlob41
    {
        public static byte[] Data41 = [];
    }

    internal struct FixedBlob42
    {
        public static byte[] Data42 = [];
    }

    internal struct FixedBlob43
    {
        public static byte[] Data43 = [];
    }

    internal struct FixedBlob44
    {
        public static byte[] Data44 = [];
    }

    internal struct FixedBlob45
    {
        public static byte[] Data45 = [];
    }

    internal struct FixedBlob46
    {
        public static byte[] Data46 = [];
    }

    internal struct FixedBlob47
    {
        public static byte[] Data47 = [];
    }

    internal struct FixedBlob48
    {
        public static byte[] Data48 = [];
    }

    internal struct FixedBlob49
    {
        public static byte[] Data49 = [];
    }

    internal struct FixedBlob50
    {
        public static byte[] Data50 = [];
    }

    internal struct FixedBlob51
    {
        public static byte[] Data51 = [];
    }

    internal struct FixedBlob52
    {
        public static byte[] Data52 = [];
    }

    internal struct FixedBlob53
    {
        public static byte[] Data53 = [];
    }

    internal struct FixedBlob54
    {
        public static byte[] Data54 = [];
    }

    internal struct FixedBlob55
    {
        public static byte[] Data55 = [];
    }

    internal struct FixedBlob56
    {
        public static byte[] Data56 = [];
    }

    internal struct FixedBlob57
    {
        public static byte[] Data57 = [];
    }

    internal struct FixedBlob58
    {
        public static byte[] Data58 = [];
    }

    internal struct FixedBlob59
    {
        public static byte[] Data59 = [];
    }

    internal struct FixedBlob60
    {
        public static byte[] Data60 = [];
    }

    internal struct FixedBlob61
    {
        public static byte[] Data61 = [];
    }

    internal struct FixedBlob62
    {
        public static byte[] Data62 = [];
    }

    internal struct FixedBlob63
    {
        public static byte[] Data63 = [];
    }

    internal struct FixedBlob64
    {
        public static byte[] Data64 = [];
    }

    internal struct FixedBlob65
    {
        public static byte[] Data65 = [];
    }

    internal struct LookupTable01
    {
        public static byte[] Data01 = [];
    }

    internal struct LookupTable02
    {
        public static byte[] Data02 = [];
    }

    internal struct LookupTable03
    {
        public static byte[] Data03 = [];
    }

    internal struct LookupTable04
    {
        public static byte[] Data04 = [];
    }

    internal struct LookupTable05
    {
        public static byte[] Data05 = [];
    }

    internal struct LookupTable06
    {
        public static byte[] Data06 = [];
    }

    internal struct LookupTable07
    {
        public static byte[] Data07 = [];
    }

    internal struct LookupTable08
    {
        public static byte[] Data08 = [];
    }

    internal struct LookupTable09
    {
        public static byte[] Data09 = [];
    }

    internal struct LookupTable10
    {
        public static byte[] Data10 = [];
    }

    internal struct LookupTable11
    {
        public static byte[] Data11 = [];
    }

    internal struct LookupTable12
    {
        public static byte[] Data12 = [];
    }

    internal struct LookupTable13
    {
        public static byte[] Data13 = [];
    }

    internal struct LookupTable14
    {
        public static byte[] Data14 = [];
    }

    internal struct LookupTable15
    {
        public static byte[] Data15 = [];
    }

    internal struct LookupTable16
    {
        public static byte[] Data16 = [];
    }

    internal struct LookupTable17
    {
        public static byte[] Data17 = [];
    }

    internal struct LookupTable18
    {
        public static byte[] Data18 = [];
    }

    internal struct LookupTable19
    {
        public static byte[] Data19 = [];
    }

    internal struct LookupTable20
    {
        public static byte[] Data20 = [];
    }

    internal struct LookupTable21
    {
        public static byte[] Data21 = [];
    }

    internal struct LookupTable22
    {
        public static byte[] Data22 = [];
    }

    internal struct LookupTable23
    {
        public static byte[] Data23 = [];
    }

    internal struct LookupTable24
    {
        public static byte[] Data24 = [];
    }

    internal struct LookupTable25
    {
        public static byte[] Data25 = [];
    }

    internal struct LookupTable26
    {
        public static byte[] Data26 = [];
    }

    internal struct LookupTable27
    {
        public static byte[] Data27 = [];
    }

    internal struct LookupTable28
    {
        public static byte[] Data28 = [];
    }

    internal struct LookupTable29
    {
        public static byte[] Data29 = [];
    }

    internal struct LookupTable30
    {
        public static byte[] Data30 = [];
    }

    internal struct LookupTable31
    {
        public static byte[] Data31 = [];
    }

    internal struct LookupTable32
    {
        public static byte[] Data32 = [];
    }

    internal struct LookupTable33
    {
        public static byte[] Data33 = [];
    }

    internal struct LookupTable34
    {
        public static byte[] Data34 = [];
    }

    internal struct LookupTable35
    {
        public static byte[] Data35 = [];
    }

    internal struct LookupTable36
    {
        public static byte[] Data36 = [];
    }

    internal struct LookupTable37
    {
        public static byte[] Data37 = [];
    }

    internal struct LookupTable38
    {
        public static byte[] Data38 = [];
    }

    internal struct LookupTable39
    {
        public static byte[] Data39 = [];
    }

    internal struct LookupTable40
    {
        public static byte[] Data40 = [];
    }

    internal struct LookupTable41
    {
        public static byte[] Data41 = [];
    }

    internal struct LookupTable42
    {
        public static byte[] Data42 = [];
    }

    internal struct PayloadBlock01
    {
        public static byte[] Bytes01 = [];
    }

    internal struct PayloadBlock05
    {
        public static byte[] Bytes05 = [];
    }

    internal struct PayloadBlock09
    {
        public static byte[] Bytes09 = [];
    }

    internal struct PayloadBlock10
    {
        public static byte[] Bytes10 = [];
    }

    internal struct PayloadBlock11
    {
        public static byte[] Bytes11 = [];
    }

    internal struct PayloadBlock12
    {
        public static byte[] Bytes12 = [];
    }

    internal struct PayloadBlock13
    {
        public static byte[] Bytes13 = [];
    }

    internal struct PayloadBlock14
    {
        public static byte[] Bytes14 = [];
    }

    internal struct PayloadBlock15
    {
        public static byte[] Bytes15 = [];
    }

    internal struct PayloadBlock16
    {
        public static byte[] Bytes16 = [];
    }

    internal struct PayloadBlock30
    {
        public static byte[] Bytes30 = [];
    }

    internal struct PayloadBlock31
    {
        public static byte[] Bytes31 = [];
    }

    internal struct PayloadBlock40
    {
        public static byte[] Bytes40 = [];
    }

    internal struct PayloadBlock44
    {
        public static byte[] Bytes44 = [];
    }

    internal struct PayloadBlock45
    {
        public static byte[] Bytes45 = [];
    }

    internal struct PayloadBlock46
    {
        public static byte[] Bytes46 = [];
    }

    internal struct PayloadBlock49
    {
        public static byte[] Bytes49 = [];
    }
}
