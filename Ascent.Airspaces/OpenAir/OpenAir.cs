/*
 * Reads an OpenAir airspace text file line by line into a list of segments, each holding a class,
 * name, floor, ceiling and an ordered list of geometry objects (points, circles and two kinds of
 * arc). LoadFromFile keeps state between lines: the segment being filled and the current arc
 * center and direction. An AC line closes the previous segment and resets that state, V lines set
 * the center and direction, and DA, DB and DC lines copy them into each new object. Helper methods
 * turn class codes, altitudes and coordinates into enums and signed decimal degrees, and throw on
 * text they don't accept. After parsing, the whole file is hashed with SHA-256 so callers can tell
 * when the data has changed, while LoadHeaderComments separately returns the leading '*' comment
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;

namespace Ascent.Airspaces.OpenAir
{
    /// <summary>
    /// Parser for OpenAir files
    /// </summary>
    public class OpenAir
    {
        /// <summary>
        /// List of airspace segments
        /// </summary>
        public List<AirspaceSegment> Segments = new List<AirspaceSegment>();
        /// <summary>
        /// Hash of the file. Useful for data change verification.
        /// </summary>
        public byte[] Hash { get; private set; }
        /// <summary>
        /// Source file name
        /// </summary>
        public string SourceFileName { get; private set; }

        /// <summary>
        /// Regex for getting altitude in 'FL number' format.
        /// </summary>
        private Regex altitudeFlRegex = new Regex(@"^FL *([0-9]+)");
        /// <summary>
        /// Regex for getting altitude in 'number attributes' format.
        /// </summary>
        private Regex altitudeRegex = new Regex(@"^([0-9]+)(.*)");
        /// <summary>
        /// Regex for getting coordinates in 'DD:MM:SSN DDD:MM:SSE' format.
        /// </summary>
        private Regex coordRegex1 = new Regex(@"([0-9]{1,2}):([0-9]{1,2}):([0-9]{1,2})(\.[0-9]+)?(N|S)([0-9]{1,3}):([0-9]{1,2}):([0-9]{1,2})(\.[0-9]+)?(E|W)");
        /// <summary>
        /// Regex for getting coordinates in 'DD:MM.MMMN DDD:MM.MMME' format.
        /// </summary>
        private Regex coordRegex2 = new Regex(@"([0-9]{1,2}):([0-9]{1,2}).([0-9]{1,3})(N|S)([0-9]{1,3}):([0-9]{1,2}).([0-9]{1,3})(E|W)");
        /// <summary>
        /// Regex for parsing variables.
        /// </summary>
        private Regex variableRegex = new Regex(@"^(D|X|W|Z)=(.+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Allowed airspace classes in OpenAir format.
        /// https://de.wikipedia.org/wiki/OpenAir_(Dateiformat)
        /// </summary>
        public enum AirspaceClass
        {
            /// <summary>
            /// Fallback for any class code ParseAirspaceClass doesn't recognise; the raw code is
            /// still kept in ClassString.
            /// </summary>
            Unknown,
            /// <summary>
            /// The R, RMZ and TMZ codes all map to this one value.
            /// </summary>
            Restricted,
            Danger,
            Prohibited,
            ClassA,
            ClassB,
            ClassC,
            ClassD,
            GliderProhibited,
            CTR,
            WaveWindow
        }

        /// <summary>
        /// Each value is a single bit, so ParseAltitude can OR a unit and a reference together; for
        /// example, Feet | AboveSeaLevel is 0x11.
        /// </summary>
        [Flags]
        public enum AltitudeAttributes
        {
            /// <summary>
            /// Stays set when a bare number such as "3500" carries no recognised attribute words.
            /// </summary>
            None = 0,
            AboveSeaLevel = 0x01,
            AboveGroudLevel = 0x02,
            FlightLevel = 0x04,
            /// <summary>
            /// Comes with an altitude value of 0, so the number alone doesn't tell it apart from
            /// ground level; callers must check the flag.
            /// </summary>
            Unlimited = 0x08,
            Feet = 0x10,
            Meters = 0x20
        }

        /// <summary>
        /// Represents an airspace segment.
        /// </summary>
        public class AirspaceSegment
        {
            /// <summary>
            /// Parsed from the AC code; ClassString keeps the exact text that followed "AC ".
            /// </summary>
            public AirspaceClass Class;
            public string ClassString;
            public string Name;
            /// <summary>
            /// Numeric part only; whether it is feet, meters or a flight level number is in
            /// CeilingType. It is 0 for GND, SFC, MSL and UNLIM.
            /// </summary>
            public float Ceiling;
            public AltitudeAttributes CeilingType;
            public float Floor;
            public AltitudeAttributes FloorType;
            /// <summary>
            /// LoadFromFile never sets this, because AT lines only check that a segment is open.
            /// </summary>
            public Coordinate LabelPosition;
            /// <summary>
            /// Geometry in file order; each DP, DA, DB and DC line appends exactly one object.
            /// </summary>
            public List<OpenAirObject> Objects = new List<OpenAirObject>();
        }
        /// <summary>
        /// Geographical coordinate.
        /// </summary>
        public class Coordinate
        {
            /// <summary>
            /// Signed decimal degrees: south latitudes and west longitudes are negative.
            /// </summary>
            public float Latitude;
            public float Longitude;
        }
        /// <summary>
        /// Base class for geometrical objects.
        /// </summary>
        public abstract class OpenAirObject { }
        public class PolygonPoint : OpenAirObject
        {
            public Coordinate Point;
        }
        public class Circle : OpenAirObject
        {
            public Coordinate Center;
            /// <summary>
            /// The number from the DC line as written, with no unit conversion.
            /// </summary>
            public float Radius;
        }
        public class ArcA : OpenAirObject
        {
            public Coordinate Center;
            public float Radius;
            /// <summary>
            /// Angles as written on the DA line, with no normalisation.
            /// </summary>
            public float StartAngle;
            public float EndAngle;
            /// <summary>
            /// Taken from the last V D line in the segment, and true when there was none.
            /// </summary>
            public bool IsClockwise;
        }
        public class ArcB : OpenAirObject
        {
            public Coordinate Center;
            /// <summary>
            /// Start and End are full coordinates parsed from the two comma-separated DB parts.
            /// </summary>
            public Coordinate Start;
            public Coordinate End;
            public bool IsClockwise;
        }

        /// <summary>
        /// Returns header comments that begin with '*'
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns></returns>
        public static string LoadHeaderComments(string path)
        {
            StringBuilder result = new StringBuilder();
            using (StreamReader reader = new StreamReader(path))
            {
                while (true)
                {
                    // At end of stream ReadLine returns null, which is mapped to an empty string
                    // so the loop stops instead of throwing.
                    var line = (reader.ReadLine() ?? string.Empty).Trim();
                    // The block ends at the first blank or non-'*' line, so later '*' lines are
                    // not collected; kept lines are trimmed but still begin with '*'.
                    if (line.Length == 0 || line[0] != '*')
                        break;
                    result.AppendLine(line);
                    if (reader.EndOfStream)
                        break;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Loads OpenAir file.
        /// </summary>
        /// <param name="path"></param>
        public void LoadFromFile(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                // The file name without its directory is recorded before parsing, so it is set
                // even if a later line throws.
                SourceFileName = Path.GetFileName(path);
                // The segment currently being filled; it joins Segments only when the next AC line
                // or the end of the file closes it.
                AirspaceSegment segment = null;
                // Arc direction and center carry over between lines and are reset on each AC line.
                bool isClockwise = true;
                Coordinate center = null;
                int lineNumber = 0;
                char[] delim = { ' ' };

                // A do-while reads at least once, so an empty file reads null, produces no
                // segments and still gets hashed; continue jumps straight to the EndOfStream test.
                do
                {
                    string line = (reader.ReadLine() ?? string.Empty).Trim();
                    lineNumber++;
                    if (line.Length == 0)
                        continue;

                    // '*' lines anywhere in the file are skipped as comments.
                    if (line[0] == '*')
                        continue;

                    // Keywords are matched case-insensitively together with their trailing space;
                    // a bare keyword such as "AC" is trimmed, misses every prefix and ends in the
                    // "Unexpected object" exception.
                    if (line.StartsWith("AC ", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each segment must hold at least one geometry object before the next AC
                        // line starts a new one.
                        if (segment != null && segment.Objects.Count == 0)
                            throw new Exception("Empty segment detected");

                        if (segment != null)
                            Segments.Add(segment);

                        segment = new AirspaceSegment();
                        // Reset so that a center or direction from the previous segment can't leak
                        // into this segment's arcs.
                        center = null;
                        isClockwise = true;

                        // The line is split at most once: "AC CTR" gives ["AC", "CTR"], and for
                        // AN, "AN Alpha Bravo" keeps "Alpha Bravo" whole in tokens[1].
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid AC");
                        segment.Class = ParseAirspaceClass(tokens[1]);
                        segment.ClassString = tokens[1];
                    }
                    else if (line.StartsWith("AN ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid AN");
                        segment.Name = tokens[1];
                    }
                    else if (line.StartsWith("AH ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid AH");
                        // The out argument writes the altitude type straight into the segment's
                        // CeilingType field.
                        segment.Ceiling = ParseAltitude(tokens[1], out segment.CeilingType);
                    }
                    else if (line.StartsWith("AL ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid AL");
                        segment.Floor = ParseAltitude(tokens[1], out segment.FloorType);
                    }
                    else if (line.StartsWith("AT ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        // Label position is ignored
                    }
                    else if (line.StartsWith("V ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid V");
                        // Whitespace is removed before matching, so "V X = 48:17:40 N 009:57:12 E"
                        // becomes "X=48:17:40N009:57:12E".
                        var varData = tokens[1].RemoveWhitespace();
                        var match = variableRegex.Match(varData);
                        if (!match.Success)
                            throw new Exception("Invalid V");
                        // W and Z lines pass the regex but change nothing, because only D and X
                        // have cases here.
                        switch (match.Groups[1].Value)
                        {
                            case "D":
                            case "d":
                                isClockwise = ParseClockwise(match.Groups[2].Value);
                                break;
                            case "X":
                            case "x":
                                // This center stays in effect for every following DA, DB and DC
                                // line until another V X or AC line; all those objects refer to
                                // the same Coordinate instance.
                                center = ParseCenter(match.Groups[2].Value);
                                break;
                        }
                    }
                    else if (line.StartsWith("DP ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid DP");
                        // Whitespace is stripped so that a spaced-out coordinate such as "48:17:40
                        // N 009:57:12 E" still matches the coordinate regexes.
                        Coordinate coord = ParseCoordinate(tokens[1].RemoveWhitespace());
                        segment.Objects.Add(new PolygonPoint() { Point = coord });
                    }
                    else if (line.StartsWith("DA ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        // Arcs and circles require a V X line earlier in the same segment, since
                        // the center is cleared on every AC line.
                        if (center == null)
                            throw new Exception("Center is not defined");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid DA");
                        // "DA 2,270,290" gives Radius 2, StartAngle 270 and EndAngle 290; the
                        // invariant culture expects '.' decimals, and float.Parse accepts spaces
                        // around each part.
                        var parts = tokens[1].Split(new char[] { ',' });
                        if (parts.Length != 3)
                            throw new Exception("Invalid DA");
                        ArcA obj = new ArcA
                        {
                            Center = center,
                            IsClockwise = isClockwise,
                            Radius = float.Parse(parts[0], CultureInfo.InvariantCulture),
                            StartAngle = float.Parse(parts[1], CultureInfo.InvariantCulture),
                            EndAngle = float.Parse(parts[2], CultureInfo.InvariantCulture)
                        };
                        segment.Objects.Add(obj);
                    }
                    else if (line.StartsWith("DB ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        if (center == null)
                            throw new Exception("Center is not defined");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid DB");
                        // Exactly two comma-separated coordinates, start then end, such as "DB
                        // 48:17:40N009:57:12E, 48:20:00N010:00:00E".
                        var parts = tokens[1].Split(new char[] { ',' });
                        if (parts.Length != 2)
                            throw new Exception("Invalid DB");
                        ArcB obj = new ArcB
                        {
                            Center = center,
                            IsClockwise = isClockwise,
                            Start = ParseCoordinate(parts[0].RemoveWhitespace()),
                            End = ParseCoordinate(parts[1].RemoveWhitespace()),
                        };
                        segment.Objects.Add(obj);
                    }
                    else if (line.StartsWith("DC ", StringComparison.OrdinalIgnoreCase))
                    {
                        if (segment == null)
                            throw new Exception("Segment not started");
                        if (center == null)
                            throw new Exception("Center is not defined");
                        var tokens = line.Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 2)
                            throw new Exception("Invalid DC");
                        // A circle takes the current center but not the direction.
                        Circle obj = new Circle
                        {
                            Center = center,
                            Radius = float.Parse(tokens[1], CultureInfo.InvariantCulture)
                        };
                        segment.Objects.Add(obj);
                    }
                    else
                        throw new Exception("Unexpected object detected");

                } while (!reader.EndOfStream);

                // The last segment has no following AC line to close it, so it is added here.
                if (segment != null)
                    Segments.Add(segment);
            }

            // Compute file hash
            using var hasher = new SHA256CryptoServiceProvider();
            // The file is opened a second time after parsing and its raw bytes are hashed into 32
            // bytes; FileShare.ReadWrite lets other handles stay open while hashing.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Hash = hasher.ComputeHash(fileStream);
            }
        }

        /// <summary>
        /// Parse airspace class string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private AirspaceClass ParseAirspaceClass(string input)
        {
            // Each comparison ignores case and the first matching branch wins; any unmatched code
            // returns Unknown.
            if (input.Equals("R", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("RMZ", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("TMZ", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.Restricted;
            }
            else if (input.Equals("Q", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.Danger;
            }
            else if (input.Equals("P", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.Prohibited;
            }
            else if (input.Equals("A", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.ClassA;
            }
            else if (input.Equals("B", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.ClassB;
            }
            else if (input.Equals("C", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.ClassC;
            }
            else if (input.Equals("D", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.ClassD;
            }
            else if (input.Equals("GP", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.GliderProhibited;
            }
            else if (input.Equals("CTR", StringComparison.OrdinalIgnoreCase))
            {
                return AirspaceClass.CTR;
            }
            else if (input.Equals("W", StringComparison.OrdinalIgnoreCase))
            {
                // "W" maps to the wave window class.
                return AirspaceClass.WaveWindow;
            }
            else
                return AirspaceClass.Unknown;
        }

        /// <summary>
        /// Parse altitude string.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="altitudeType"></param>
        /// <returns></returns>
        private float ParseAltitude(string input, out AltitudeAttributes altitudeType)
        {
            input = input.Trim();
            // The numeric match is computed up front but is used only in the final numeric branch.
            Match match = altitudeRegex.Match(input);
            altitudeType = AltitudeAttributes.None;
            // Whole-word keywords are checked first; "GND" alone means ground level here, while
            // "GND" after a number is handled as an attribute below.
            if (input.Equals("GND", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("SFC", StringComparison.OrdinalIgnoreCase))
            {
                altitudeType = AltitudeAttributes.AboveGroudLevel;
                return 0.0f;
            }
            else if (input.Equals("UNLIM", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("UNLIMITED", StringComparison.OrdinalIgnoreCase))
            {
                altitudeType = AltitudeAttributes.Unlimited;
                return 0.0f;
            }
            else if (input.Equals("MSL", StringComparison.OrdinalIgnoreCase))
            {
                altitudeType = AltitudeAttributes.AboveSeaLevel;
                return 0.0f;
            }
            else if (input.StartsWith("FL", StringComparison.OrdinalIgnoreCase))
            {
                var match2 = altitudeFlRegex.Match(input);
                if (!match2.Success)
                    throw new Exception("Invalid AH or AL FL");
                altitudeType = AltitudeAttributes.FlightLevel;
                return float.Parse(match2.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            else if (match.Success)
            {
                // Each attribute adds its flag, so "1500 FT MSL" yields Feet and AboveSeaLevel.
                var attribs = match.Groups[2].Value.ToUpperInvariant().Split(new char[] { ',', ' ' });
                // "2000ft AGL" gives group 1 "2000" and group 2 "ft AGL", uppercased and split to
                // ["FT", "AGL"], so Feet | AboveGroudLevel and 2000; unrecognised words are
                // ignored.
                if (attribs.Contains("MSL"))
                    altitudeType |= AltitudeAttributes.AboveSeaLevel;
                if (attribs.Contains("AGL") || attribs.Contains("GND"))
                    altitudeType |= AltitudeAttributes.AboveGroudLevel;
                if (attribs.Contains("F") || attribs.Contains("FT"))
                    altitudeType |= AltitudeAttributes.Feet;
                if (attribs.Contains("M"))
                    altitudeType |= AltitudeAttributes.Meters;
                // Two conflicting flags are refused.
                if (altitudeType.HasFlag(AltitudeAttributes.Feet) && altitudeType.HasFlag(AltitudeAttributes.Meters))
                    throw new Exception("Invalid AH or AL. Both 'Feet' and 'Meters' attributes specified.");
                if (altitudeType.HasFlag(AltitudeAttributes.AboveSeaLevel) && altitudeType.HasFlag(AltitudeAttributes.AboveGroudLevel))
                    throw new Exception("Invalid AH or AL. Both 'AboveSeaLevel' and 'AboveGroudLevel' attributes specified.");
                // Only the leading digits captured by group 1 are returned.
                return float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            else
                throw new Exception("Invalid AH or AL");
        }

        /// <summary>
        /// Parse center V X tag.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private Coordinate ParseCenter(string input)
        {
            // V X centers accept the same two coordinate formats as DP points.
            return ParseCoordinate(input);
        }

        /// <summary>
        /// Parse clockwise V D tag.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool ParseClockwise(string input)
        {
            // Compared exactly after the caller removed whitespace; anything but "+" or "-"
            // throws.
            if (input.Equals("+"))
                return true;
            else if (input.Equals("-"))
                return false;
            else
                throw new Exception("Invalid V D");
        }

        /// <summary>
        /// Parse coordinate string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private Coordinate ParseCoordinate(string input)
        {
            Coordinate result = new Coordinate();

            // Try parsing input that looks like "48:17:40N009:57:12E
            Match match = coordRegex1.Match(input);
            // The regex isn't anchored, so the first match anywhere in the input is used.
            if (match.Success)
            {
                int deg = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                int min = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                float sec;

                // Group 4 holds the optional fraction including its dot, so "40" + ".5" parses as
                // 40.5 seconds.
                if (match.Groups[4].Success)
                    sec = float.Parse(match.Groups[3].Value + match.Groups[4].Value, CultureInfo.InvariantCulture);
                else
                    sec = float.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);

                // The regex admits only uppercase N or S, so anything but "N" here means south.
                int mul = match.Groups[5].Value.Equals("N") ? 1 : -1;
                // "48:17:40N" gives 48 + 17/60 + 40/3600 ≈ 48.2944.
                result.Latitude = mul * (deg + min / 60.0f + sec / 3600.0f);

                deg = int.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture);
                min = int.Parse(match.Groups[7].Value, CultureInfo.InvariantCulture);

                if (match.Groups[9].Success)
                    sec = float.Parse(match.Groups[8].Value + match.Groups[9].Value, CultureInfo.InvariantCulture);
                else
                    sec = float.Parse(match.Groups[8].Value, CultureInfo.InvariantCulture);
                mul = match.Groups[10].Value.Equals("E") ? 1 : -1;
                // "009:57:12E" gives 9 + 0.95 + 0.00333 ≈ 9.9533; a W suffix would give -9.9533.
                result.Longitude = mul * (deg + min / 60.0f + sec / 3600.0f);
            }
            else
            {
                // Try parsing input that looks like "49:17.883N008:25.120E"
                match = coordRegex2.Match(input);
                // Tried only when the degrees-minutes-seconds form doesn't match.
                if (match.Success)
                {
                    int deg = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    int min = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                    // The digits after the minutes are thousandths of a minute; right-padding
                    // makes "88" read as 880, that is 0.880 minutes.
                    int mil = int.Parse(match.Groups[3].Value.PadRight(3, '0'), CultureInfo.InvariantCulture);
                    

                    int mul = match.Groups[4].Value.Equals("N") ? 1 : -1;
                    // Dividing by 60000 turns thousandths of a minute into degrees: "49:17.883N"
                    // gives 49 + 0.28333 + 0.01472 ≈ 49.2981.
                    result.Latitude = mul * (deg + min / 60.0f + mil / 60000.0f);

                    deg = int.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture);
                    min = int.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture);
                    mil = int.Parse(match.Groups[7].Value.PadRight(3, '0'), CultureInfo.InvariantCulture);
                    mul = match.Groups[8].Value.Equals("E") ? 1 : -1;
                    // "008:25.120E" gives 8 + 0.41667 + 0.002 ≈ 8.4187.
                    result.Longitude = mul * (deg + min / 60.0f + mil / 60000.0f);
                }
                else
                    throw new Exception("Invalid coordinate format");
            }

            return result;
        }
    }

    /// <summary>
    /// Helper extension class.
    /// </summary>
    internal static class Ext
    {
        /// <summary>
        /// Removes whitespace characters from string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemoveWhitespace(this string input)
        {
            // Drops every character for which char.IsWhiteSpace is true, including tabs and
            // non-breaking spaces, not only ASCII spaces.
            return new string(input.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
