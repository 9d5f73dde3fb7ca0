/*
 * Validates a user-supplied JSON template that describes binary telemetry frames, and builds an
 * annotated example of one. Parse checks frame layout, checksum and fields, then stores a setter
 * and a mask bit on each field so a decoder can route decoded values into the arrays of a Sample.
 * The file also holds several UI support types. One throttle pauses decorative animation after a
 * run of slow frames. A set of achievements is kept in a small versioned text file and saved
 * through a temp-file swap. A thin bar draws achievement progress, and a fixed build-channel
 * identity is exposed.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
namespace WaterRocketGroundStation
{
    /// <summary>
    /// Public properties are the JSON shape read by JavaScriptSerializer. The internal fields below
    /// are filled only by Parse, so a profile built any other way leaves them null or zero.
    /// </summary>
    public sealed class CustomTelemetryProfile
    {
        public string Format { get; set; }
        public string Name { get; set; }
        public string HeaderHex { get; set; }
        public int IdOffset { get; set; }
        public int LengthOffset { get; set; }
        public int LengthBytes { get; set; }
        public string LengthEndian { get; set; }
        public int PayloadOffset { get; set; }
        public string Checksum { get; set; }
        public List<CustomTelemetryFrame> Frames { get; set; }
        /// <summary>
        /// Header holds the decoded HeaderHex bytes. TailBytes is the checksum length at the end of
        /// the frame, and Lookup maps a frame Id to its definition.
        /// </summary>
        internal byte[] Header; internal int TailBytes; internal Dictionary<int, CustomTelemetryFrame> Lookup;
        /// <summary>
        /// Set to true as soon as any field of any frame targets the pwm or mag group. They stay
        /// false otherwise.
        /// </summary>
        internal bool HasPwm, HasMag;
        /// <summary>
        /// Checks run in a fixed order and the first failure throws InvalidDataException with a
        /// message for the user. On success the same object comes back with its derived fields and
        /// per-field Width, Mask and Assign set.
        /// </summary>
        internal static CustomTelemetryProfile Parse(string json)
        {
            // The size limit counts characters and is checked before deserializing, so an
            // oversized string is never parsed.
            if (json == null || json.Length > 256 * 1024) throw new InvalidDataException("模板为空或超过256 KiB。");
            // RecursionLimit caps how deeply the JSON may nest. MaxJsonLength matches the 256 KiB
            // limit checked above.
            var p = new JavaScriptSerializer { MaxJsonLength = 256 * 1024, RecursionLimit = 32 }.Deserialize<CustomTelemetryProfile>(json);
            if (p == null || p.Format != "WRGS-TELEMETRY 1") throw new InvalidDataException("Format 应为 WRGS-TELEMETRY 1。");
            if (string.IsNullOrWhiteSpace(p.Name) || p.Name.Length > 32 || p.Name.Any(char.IsControl)) throw new InvalidDataException("模式名称应为1～32个单行字符。");
            // Tokens may be separated by spaces, dashes or tabs, so "AA-AA" and "AA AA" both give
            // {0xAA, 0xAA}. Any bad or out-of-range token is reported as a single
            // InvalidDataException. A null HeaderHex gives an empty array, which the next check
            // rejects.
            try { p.Header = (p.HeaderHex ?? "").Split(new[] { ' ', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(x => byte.Parse(x, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture)).ToArray(); }
            catch { throw new InvalidDataException("HeaderHex 应为用空格分隔的十六进制字节。"); }
            if (p.Header.Length < 1 || p.Header.Length > 16) throw new InvalidDataException("帧头须为1～16字节。");
            // With the template values (header 2 bytes, IdOffset 2, LengthOffset 3, LengthBytes 1,
            // PayloadOffset 4): 2 ≥ 2, 2 < 4, 3 ≤ 4−1, and Id 2 lies outside [3,4), so the layout
            // passes. The ID and length may appear in either order, and gaps between them are
            // allowed.
            if (p.PayloadOffset < p.Header.Length || p.PayloadOffset > 128 || p.IdOffset < p.Header.Length || p.IdOffset >= p.PayloadOffset || p.LengthOffset < p.Header.Length || (p.LengthBytes != 1 && p.LengthBytes != 2) || p.LengthOffset > p.PayloadOffset - p.LengthBytes || (p.IdOffset >= p.LengthOffset && p.IdOffset < p.LengthOffset + p.LengthBytes)) throw new InvalidDataException("帧ID/长度位置须位于帧头之后、数据之前且不重叠；长度支持1或2字节。");
            if (p.LengthEndian != "big" && p.LengthEndian != "little") throw new InvalidDataException("LengthEndian 应为 big 或 little。");
            if (p.Checksum != "sum8" && p.Checksum != "sum8add8" && p.Checksum != "xor8" && p.Checksum != "none") throw new InvalidDataException("Checksum 支持 sum8、sum8add8、xor8、none。");
            // sum8add8 stores two checksum bytes, sum8 and xor8 store one, and none stores zero.
            p.TailBytes = p.Checksum == "none" ? 0 : p.Checksum == "sum8add8" ? 2 : 1;
            if (p.Frames == null || p.Frames.Count < 1 || p.Frames.Count > 64) throw new InvalidDataException("每个模式支持1～64种帧。");
            // totalFields adds up across all frames, so the 256-field limit applies to the whole
            // template.
            p.Lookup = new Dictionary<int, CustomTelemetryFrame>(); int totalFields = 0;
            foreach (var f in p.Frames)
            {
                // Lookup is filled only after a frame's fields pass, so ContainsKey here catches
                // duplicate Ids among frames already accepted. A 1-byte length field caps a
                // payload at 255 bytes.
                if (f == null || f.Id < 0 || f.Id > 255 || p.Lookup.ContainsKey(f.Id) || f.PayloadLength < 1 || f.PayloadLength > 4096 || (p.LengthBytes == 1 && f.PayloadLength > 255)) throw new InvalidDataException("帧ID应唯一且为0～255；数据长度应在长度字段可表示范围内且不超过4096。");
                if (f.Fields != null && f.Fields.Any(fd => fd != null && ((fd.DisplayName ?? "").Length > 80 || (fd.Unit ?? "").Length > 24))) throw new InvalidDataException("字段显示名称最多80字、单位最多24字。");
                // Because of short-circuit evaluation, the running total only grows when Fields is
                // non-null and non-empty.
                if (f.Fields == null || f.Fields.Count == 0 || (totalFields += f.Fields.Count) > 256) throw new InvalidDataException("帧字段不能为空，每个模式最多256个字段。");
                // Target names only need to be unique within one frame, and the comparison ignores
                // case. Two frames may write the same target.
                var targets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var fd in f.Fields)
                {
                    if (fd == null) throw new InvalidDataException("同一帧存在空字段或重复目标。");
                    string[] types = { "i8", "u8", "i16", "u16", "i32", "u32", "f32", "f64" };
                    if (!types.Contains(fd.Type)) throw new InvalidDataException("不支持的数值类型：" + fd.Type);
                    // The width comes from the type suffix: "f64" gives 8, "u32" or "f32" gives 4,
                    // "i16" gives 2, and "u8" or "i8" gives 1.
                    fd.Width = fd.Type.EndsWith("64") ? 8 : fd.Type.EndsWith("32") ? 4 : fd.Type.EndsWith("16") ? 2 : 1;
                    // Offset is relative to the payload and the whole value must fit. With
                    // PayloadLength 12 and an i32 field, the largest allowed offset is 8. Endian
                    // must be exactly "big" or "little", and Scale and Bias must be finite.
                    if (fd.Offset < 0 || fd.Offset > f.PayloadLength - fd.Width || (fd.Endian != "big" && fd.Endian != "little") || !Finite(fd.Scale) || !Finite(fd.Bias)) throw new InvalidDataException("字段越界、字节序或缩放无效：" + fd.Target);
                    var parts = (fd.Target ?? "").Split('.');
                    // The target must have exactly one dot and an integer index, as in "Pwm.3". A
                    // signed index such as "-1" parses here and is rejected by the range check
                    // below.
                    int slot; if (parts.Length != 2 || !int.TryParse(parts[1], out slot)) throw new InvalidDataException("Target 使用 Angle.0、Pwm.0 等名称和从0开始的下标。");
                    string group = parts[0].ToLowerInvariant();
                    int limit, maskBit;
                    Func<Sample, double[]> values;
                    // Each group chooses the array getter, the slot count and the mask bit.
                    // Position and velocity share bit 64. For UserData the bit depends on the
                    // slot, so UserData.3 gives 1 << 11.
                    switch (group)
                    {
                        case "angle": values = s => s.Angle; limit = 3; maskBit = 1; break;
                        case "rate": values = s => s.Rate; limit = 3; maskBit = 2; break;
                        case "acceleration": values = s => s.Acceleration; limit = 3; maskBit = 4; break;
                        case "torque": values = s => s.Torque; limit = 3; maskBit = 8; break;
                        case "position": values = s => s.Position; limit = 3; maskBit = 64; break;
                        case "velocity": values = s => s.Velocity; limit = 3; maskBit = 64; break;
                        case "pwm": values = s => s.Pwm; limit = 4; maskBit = 1 << 20; p.HasPwm = true; break;
                        case "mag": values = s => s.Mag; limit = 3; maskBit = 1 << 21; p.HasMag = true; break;
                        case "userdata": values = s => s.UserData; limit = 12; maskBit = 1 << (8 + slot); break;
                        default: throw new InvalidDataException("不支持的目标组：" + parts[0]);
                    }
                    // Runs after the switch, so a mask computed from an out-of-range UserData slot
                    // is never stored.
                    if (slot < 0 || slot >= limit) throw new InvalidDataException("目标下标越界：" + fd.Target);
                    // The target is stored back in canonical lowercase form such as "angle.0".
                    // "Angle.0" and "ANGLE.0" in one frame therefore collide as duplicates.
                    fd.Target = group + "." + slot; if (!targets.Add(fd.Target)) throw new InvalidDataException("重复目标：" + fd.Target);
                    fd.Mask = maskBit;
                    // The lambda captures this iteration's values and slot. It writes into
                    // whichever Sample it is given at call time, at that fixed index.
                    fd.Assign = (sample, value) => values(sample)[slot] = value;
                }
                // A frame is registered only after every one of its fields has passed validation.
                p.Lookup.Add(f.Id, f);
            }
            return p;
        }

        internal static bool Finite(double value) { return !double.IsNaN(value) && !double.IsInfinity(value); }
        /// <summary>
        /// Builds an example profile and round-trips it through the serializer into nested
        /// dictionaries. Chinese usage notes are inserted at the root, frame and field level, and
        /// the result goes through StationReadableJson.Format.
        /// </summary>
        internal static string Template()
        {
            var sample = new CustomTelemetryProfile
            {
                Format = "WRGS-TELEMETRY 1",
                Name = "自定义姿态示例",
                HeaderHex = "AA AA",
                IdOffset = 2,
                LengthOffset = 3,
                LengthBytes = 1,
                LengthEndian = "big",
                PayloadOffset = 4,
                Checksum = "sum8",
                Frames = new List<CustomTelemetryFrame>
                {
                    new CustomTelemetryFrame
                    {
                        Id = 1,
                        PayloadLength = 12,
                        Fields = new List<CustomTelemetryField>
                        {
                            new CustomTelemetryField { DisplayName = "横滚角", Unit = "°", Target = "Angle.0", Offset = 0, Type = "i16", Scale = 0.01 },
                            new CustomTelemetryField { DisplayName = "俯仰角", Unit = "°", Target = "Angle.1", Offset = 2, Type = "i16", Scale = 0.01 },
                            new CustomTelemetryField { DisplayName = "偏航角", Unit = "°", Target = "Angle.2", Offset = 4, Type = "i16", Scale = 0.01 },
                            new CustomTelemetryField { DisplayName = "高度（示例）", Unit = "m", Target = "Position.2", Offset = 6, Type = "i32", Scale = 0.01 }
                        }
                    }
                }
            };
            var serializer = new JavaScriptSerializer();
            var root = new Dictionary<string, object>();
            // The general-usage note is added to root before the profile keys are merged in.
            root.Add("使用总说明", new[] { "本模板描述地面站收到的字节流如何拆帧、校验并换算成物理量，只作用于接收方向的解析。",
                "导入成功后，解析模式自动切换为“高级解析模板”；此后按本模板 Frames 声明的帧解码，未声明的帧 ID 不再按标准遥测解析，也不会自动补解析。",
                "导入只影响接收解析与显示：不修改按钮或导航布局，不发送板端命令，不修改板端固件，也不改变历史文件格式与电脑时间轴定义。",
                "字段的显示名称与单位只影响显示文字，不做数值换算；换算只由 Scale 与 Bias 决定（实际值=原数值×Scale+Bias）。",
                "恢复方法：在“程序设置 → 数据与分析 → 回传解析”下拉框中选回原解析模式即可；导入失败时保留原模式，不影响当前解析。" });
            // Serializing and then deserializing turns the typed sample into mutable Dictionary
            // objects, so note keys can be added inside frames and fields. Internal fields such as
            // Header and Lookup are not public, so they do not appear in the output.
            var parsedTemplate = serializer.Deserialize<Dictionary<string, object>>(serializer.Serialize(sample));
            // root.Add throws on a duplicate key. The English property names never clash with the
            // Chinese note keys already present.
            foreach (KeyValuePair<string, object> pair in parsedTemplate) root.Add(pair.Key, pair.Value);
            var usage = new Dictionary<string, object>();
            usage.Add("使用方法", "按实际回传字节格式修改本 JSON 后，在“程序设置 → 数据与分析 → 回传解析”点击“导入高级解析模板”。只解析接收数据，不发送任何板端命令；导入失败保留原模式。");
            usage.Add("Format", "模板格式标识，固定为 WRGS-TELEMETRY 1，导入时校验。");
            usage.Add("Name", "模式名称（1～32 个单行字符），显示在解析模式下拉框。");
            usage.Add("HeaderHex", "帧头，十六进制字节、空格分隔（1～16 字节）。解析器只在字节流出现完整帧头处开始识别一帧。");
            usage.Add("IdOffset", "帧 ID 字节在“整帧”中的偏移，从第 0 字节计数；必须位于帧头之后。");
            usage.Add("LengthOffset", "长度字段在整帧中的偏移。长度字段的值只表示“数据区”字节数，不含帧头、ID、长度与校验。");
            usage.Add("LengthBytes", "长度字段占 1 或 2 字节。");
            usage.Add("LengthEndian", "长度字段字节序：big=高字节在前，little=低字节在前。");
            usage.Add("PayloadOffset", "数据区起始字节在整帧中的偏移（本示例=4：AA AA 01 0C 之后）。注意 IdOffset/LengthOffset/PayloadOffset 都是整帧偏移，而下面每个字段的 Offset 是相对数据区的偏移。");
            usage.Add("Checksum", "校验方式：sum8=除校验字节外逐字节求和取低 8 位；sum8add8=逐字节和与累计和共 2 字节；xor8=逐字节异或；none=不校验。校验范围从帧头开始，校验码固定在帧尾。不支持 CRC、加密、压缩、转义与文本协议。");
            usage.Add("Frames", "帧列表（1～64 种），按帧 ID 匹配收到的帧；未在列表中的帧 ID 会被忽略，不产生遥测。");
            usage.Add("完整示例演算", "示例帧 AA AA 01 0C 00 64 00 C8 00 00 00 00 00 FA：AA AA=帧头；01=帧 ID；0C=长度 12（数据区 12 字节）；数据区 00 64=原值 100×0.01=横滚角 1°；00 C8=200×0.01=俯仰角 2°；00 00 00 00=偏航角 0；00 00 00 FA=250×0.01=高度 2.5 m（Position.2）；末字节 FA=前 16 字节逐字节求和的低 8 位（sum8 校验）。");
            usage.Add("字段Offset说明", "字段的 Offset 从数据区第 0 字节计数；整帧偏移=PayloadOffset+Offset。");
            usage.Add("数值换算", "实际值=原数值×Scale+Bias。单位只改变显示文字，不参与换算。");
            usage.Add("显示边界", "Position/Velocity/Torque 目前没有独立曲线页，数值进入遥测缓存但界面不单独绘制曲线；Angle/Rate/Acceleration/Pwm/Mag/UserData 有对应显示。");
            root["说明"] = usage;
            // Nested arrays come back from deserialization as a non-generic collection, so they
            // are read through IEnumerable. Any element that is not a dictionary is skipped.
            var frameList = root["Frames"] as System.Collections.IEnumerable;
            if (frameList != null)
                foreach (var frameItem in frameList.Cast<object>().Select(item => item as Dictionary<string, object>).Where(item => item != null))
                {
                    var frameUsage = new Dictionary<string, object>();
                    frameUsage.Add("Id", "帧 ID 字节取值（0～255，同一模板内唯一）。主机按它选择本帧的字段映射。");
                    frameUsage.Add("PayloadLength", "该帧数据区固定字节数，必须与长度字段实际值一致且不超过 4096。");
                    frameUsage.Add("Fields", "字段映射列表（每模板最多 256 个字段），把数据区里的字节翻译成地面站物理量。");
                    frameItem["说明"] = frameUsage;
                    var fields = frameItem["Fields"] as System.Collections.IEnumerable;
                    if (fields != null)
                    {
                        var fieldUsage = new Dictionary<string, object>();
                        fieldUsage.Add("Target", "写入哪个物理量。Angle.0～2=横滚/俯仰/偏航（°）；Rate.0～2=角速度（°/s）；Acceleration.0～2=加速度（m/s²）；Torque.0～2=力矩；Position.0～2=位置（m）；Velocity.0～2=速度（m/s）；Mag.0～2=磁力计原始量；Pwm.0～3=四路 PWM（μs）；UserData.0～11=用户自定义通道。下标从 0 开始。");
                        fieldUsage.Add("Offset", "该字段在数据区内的起始偏移（字节）。");
                        fieldUsage.Add("Type", "数值类型：i8/u8/i16/u16/i32/u32=有/无符号整数，f32/f64=IEEE 浮点。");
                        fieldUsage.Add("Endian", "字段字节序：big=高字节在前，little=低字节在前。");
                        fieldUsage.Add("Scale", "缩放系数：实际值=原数值×Scale+Bias。本示例角度原值单位为 0.01°，Scale=0.01 后才得到°。");
                        fieldUsage.Add("Bias", "偏置：实际值=原数值×Scale+Bias，默认 0。");
                        fieldUsage.Add("DisplayName", "显示名称（≤80 字），用于曲线与卡片，可留空。");
                        fieldUsage.Add("Unit", "显示单位（≤24 字），不参与数值换算，可留空。");
                        fieldUsage.Add("Visible", "是否显示曲线（true/false，可省略）。");
                        foreach (var fld in fields.Cast<object>().Select(item => item as Dictionary<string, object>).Where(item => item != null))
                            fld["说明"] = "Target 决定写入哪个物理量（如 Angle.0=横滚角）；Offset 是数据区内起始偏移；Type/Endian 决定字节如何解码；实际值=原数值×Scale+Bias。详见模板顶部“说明”。";
                        frameItem["字段可用键说明"] = fieldUsage;
                    }
                }
            return StationReadableJson.Format(serializer.Serialize(root));
        }
    }
}
namespace WaterRocketGroundStation
{
    /// <summary>低端笔记本的局部卡顿保护：连续慢帧时暂停装饰动画约 0.8 秒，连续流畅帧后立即恢复。</summary>
    internal static class StationUiLoadBudget
    {
        /// <summary>
        /// A monotonic millisecond clock that starts when the class is first used. All timestamps
        /// below are read from it.
        /// </summary>
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// Animation is allowed once the elapsed time reaches this value. A value of 0 allows it at
        /// once.
        /// </summary>
        static long recoverAt;
        static long lastSlowAt;
        static int slowCount, healthyCount;
        internal static bool AnimationAllowed { get { return clock.ElapsedMilliseconds >= recoverAt; } }
        /// <summary>
        /// A delay of 160 ms or more counts as slow, and under 35 ms counts as healthy. Delays in
        /// between leave both counters unchanged. For example, slow delays at 0, 500 and 900 ms set
        /// recoverAt to 1700, and each further slow delay pushes it later. Three healthy delays in
        /// a row, with no slow one between them, clear the pause early.
        /// </summary>
        internal static void NoteDelay(long delay)
        {
            long now = clock.ElapsedMilliseconds;
            if (delay >= 160)
            {
                // A gap of more than one second since the last slow delay restarts the run. A slow
                // delay at 2000 ms after one at 900 ms therefore counts as 1 again.
                if (now - lastSlowAt > 1000) slowCount = 0;
                lastSlowAt = now; healthyCount = 0;
                if (++slowCount >= 3) recoverAt = now + 800;
            }
            else if (delay < 35)
            {
                slowCount = 0;
                if (++healthyCount >= 3) recoverAt = 0;
            }
        }
        /// <summary>
        /// Restores the start state for tests. The stopwatch itself keeps running.
        /// </summary>
        internal static void ResetForTest() { recoverAt = 0; slowCount = healthyCount = 0; lastSlowAt = 0; }
    }
}
namespace WaterRocketGroundStation
{
    /// <summary>成就页签，首选尺寸固定为 320×240。</summary>
    internal sealed class AchievementTabPage : TabPage { internal AchievementTabPage() : base("成就清单") { } public override Size GetPreferredSize(Size proposedSize) { return new Size(320, 240); } }
}
namespace WaterRocketGroundStation
{
    /// <summary>
    /// A fixed list of achievements. Only these Ids are accepted when loading or completing, and
    /// their order sets the order in the saved file.
    /// </summary>
    internal sealed class StationAchievement
    {
        internal readonly string Id, Title, Hint;
        internal StationAchievement(string id, string title, string hint) { Id = id; Title = title; Hint = hint; }
        internal static readonly StationAchievement[] Items = new[] { new StationAchievement("navigation", "快捷导航", "使用 Alt＋数字切换一次主页面，例如 Alt＋6 打开虚拟仿真。"), new StationAchievement("tabs", "页签切换", "在有多个小页签的页面使用 Q / E 切换页签，文字编辑时保留输入。"), new StationAchievement("simulation", "首次仿真", "使用内置计算完成一次自稳或制导仿真，生成可播放的结果。"), new StationAchievement("script", "外部算法", "在虚拟仿真中导入一个 Python 或 MATLAB 仿真脚本。导入不代表脚本已经运行。"), new StationAchievement("analysis", "数据分析", "成功导入 CSV 并生成分析结果，也可以选取时间段重新分析。"), new StationAchievement("history", "历史探索", "打开 WRW、TEE 或 CSV 历史波形，再对曲线进行一次局部缩放。"), new StationAchievement("parameters", "参数方案", "预览并确认导入一次参数方案，更新本地表格。无需发送设备参数。"), new StationAchievement("camera", "视频接入", "成功连接一次摄像头并建立实时预览。"), new StationAchievement("csv_record", "持续记录", "成功创建 CSV 记录文件并开始记录；不代表已经收到遥测。"), new StationAchievement("nn_collect", "训练素材", "在当前模型中配置输入与输出，成功开始收集数据。"), new StationAchievement("nn_infer", "模型预测", "使用已加载模型完成一次单点预测，显示预测结果。"), new StationAchievement("explore_status", "飞控状态", "功能探索 · 打开飞控状态，了解姿态、运动与回传状态。"), new StationAchievement("explore_wave", "数据波形", "功能探索 · 打开数据波形，了解实时采集、历史导入、多波形对比和曲线样式。"), new StationAchievement("explore_video", "视频跟踪", "功能探索 · 打开视频跟踪，了解设备、画面格式、录像与波形联动。"), new StationAchievement("explore_analysis", "分析工具", "功能探索 · 打开数据分析，了解指标、时间范围、信号分布与多组对比。"), new StationAchievement("explore_nn", "神经网络", "功能探索 · 打开神经网络训练，了解数据收集、模型训练、推理与模型打包。"), new StationAchievement("explore_sim", "虚拟仿真", "功能探索 · 打开虚拟仿真，了解自稳、制导、微扰、曲线与外部计算程序。"), new StationAchievement("explore_path", "飞行路径", "功能探索 · 打开飞行路径，了解实时路径、制导路径与历史定位。"), new StationAchievement("explore_serial", "串口通讯", "功能探索 · 打开串口通讯，了解连接、在线调参、校准、文字发送与记录查找。"), new StationAchievement("explore_settings", "程序设置", "功能探索 · 打开程序设置，了解存储、命名、计算通讯、自定义量与分析配置。"), new StationAchievement("explore_guide", "使用指南", "功能探索 · 打开地面站介绍，了解快捷键、分析公式与仿真接口说明。"), new StationAchievement("explore_monitor", "实时监测", "功能探索 · 进入全屏实时监测，了解视频、姿态、PWM 与快捷记录。") };
    }
    internal sealed class AchievementProgressRail : Control
    {
        /// <summary>
        /// Completed and Total decide how much of the bar is filled, and Light switches between the
        /// two colour sets.
        /// </summary>
        internal int Completed, Total; internal bool Light;
        internal AchievementProgressRail() { DoubleBuffered = true; Height = 8; }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush bg = new SolidBrush(Light ? Color.FromArgb(223, 237, 243) : Color.FromArgb(21, 47, 61))) e.Graphics.FillRectangle(bg, 0, 0, Width, 4);
            // The fill width is Width × Completed / Total. With Width 200 and 5 of 22 done it is
            // about 45.5 px. When Total is 0 nothing is filled.
            using (SolidBrush fg = new SolidBrush(Light ? Color.FromArgb(0, 119, 151) : Color.FromArgb(103, 190, 210))) e.Graphics.FillRectangle(fg, 0f, 0f, Total > 0 ? (float)(Width * Completed) / Total : 0f, 4f);
        }
    }
    /// <summary>成就进度：Enabled 关闭时不再记录新成就。Reset 只清空已完成进度，不改变 Enabled。</summary>
    internal sealed class StationAchievementProgress
    {
        /// <summary>
        /// Ids are compared ordinally. file is the path that Save writes to and the constructor
        /// reads from.
        /// </summary>
        readonly HashSet<string> completed = new HashSet<string>(StringComparer.Ordinal); readonly string file;
        internal bool Enabled { get; private set; }
        /// <summary>
        /// Also false after a load that hit an oversized file or an exception. It is true again
        /// after the next successful Save.
        /// </summary>
        internal bool SaveSucceeded { get; private set; }
        /// <summary>
        /// Counts successful saves only.
        /// </summary>
        internal int Writes { get; private set; }
        internal int Count { get { return completed.Count; } }
        internal bool Has(string id) { return completed.Contains(id); }
        /// <summary>
        /// A missing file or a wrong first line leaves the defaults: enabled, with nothing
        /// completed. A file over 4096 bytes is ignored and marks SaveSucceeded false. When several
        /// Enabled lines appear, the last one wins. Completed lines add up, and unknown Ids are
        /// dropped. An exception keeps whatever was loaded before it.
        /// </summary>
        internal StationAchievementProgress(string path)
        {
            file = path; Enabled = true; SaveSucceeded = true;
            try
            {
                if (!File.Exists(file)) return;
                var info = new FileInfo(file); if (info.Length > 4096) { SaveSucceeded = false; return; }
                string[] lines = File.ReadAllLines(file, Encoding.UTF8);
                if (lines.Length == 0 || lines[0] != "WRGS-ACHIEVEMENTS 1") return;
                foreach (string line in lines.Skip(1))
                {
                    if (line == "Enabled=0") Enabled = false;
                    if (line == "Enabled=1") Enabled = true;
                    if (line.StartsWith("Completed=", StringComparison.Ordinal))
                        foreach (string id in line.Substring(10).Split(','))
                            if (StationAchievement.Items.Any(x => x.Id == id)) completed.Add(id);
                }
            }
            catch { SaveSucceeded = false; }
        }
        /// <summary>
        /// Returns true only when the feature is enabled, the Id is known and not yet completed. In
        /// that case it saves at once, and the completion stays in memory even if the save fails.
        /// </summary>
        internal bool Complete(string id)
        {
            if (!Enabled || !StationAchievement.Items.Any(x => x.Id == id) || !completed.Add(id)) return false;
            Save(); return true;
        }
        /// <summary>
        /// Saves only when the value actually changes.
        /// </summary>
        internal void SetEnabled(bool value) { if (Enabled == value) return; Enabled = value; Save(); }
        /// <summary>
        /// Saves even when the set was already empty, and leaves Enabled as it is.
        /// </summary>
        internal void Reset() { completed.Clear(); Save(); }
        void Save()
        {
            // The temp name is unique and sits next to the target file, so the final swap stays in
            // the same directory.
            string tmp = file + ".tmp-" + Guid.NewGuid().ToString("N");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Written as UTF-8 without a BOM, so the exact header match in the constructor
                // still works. Completed Ids are listed in Items order rather than in the order
                // they were earned.
                File.WriteAllLines(tmp, new[] { "WRGS-ACHIEVEMENTS 1", "Enabled=" + (Enabled ? "1" : "0"), "Completed=" + string.Join(",", StationAchievement.Items.Where(x => completed.Contains(x.Id)).Select(x => x.Id)) }, new UTF8Encoding(false));
                // Replace swaps in the new content when a file exists, with no backup copy.
                // Otherwise Move creates the file.
                if (File.Exists(file)) File.Replace(tmp, file, null); else File.Move(tmp, file);
                SaveSucceeded = true; Writes++;
            }
            catch { SaveSucceeded = false; }
            finally { try { if (File.Exists(tmp)) File.Delete(tmp); } catch { } }
        }
    }
}
namespace WaterRocketGroundStation
{
    internal static class StationUpdateIdentity
    {
        /// <summary>
        /// A compile-time constant, fixed to false here.
        /// </summary>
        internal const bool OfficialReleaseBuild = false;
        internal static string ChannelText { get { return "本地构建"; } }
    }
}
