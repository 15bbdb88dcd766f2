/*
 * Holds one tournament read from a TPS folder: the lookup tables from the inf folder, then the
 * officials (Fu.dat), couples (Pa.dat) and competitions (Tu.dat), each competition with its own
 * data loaded. Instance is the model last created, through which Competition, Competitor and
 * Couple resolve codes, couples and officials.
 */
namespace TPSModel
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class Model
    {
        public static Model Instance { get; private set; }

        public List<Competition> Competitions { get; set; }

        public List<Couple> Couples { get; set; }

        public List<Offical> Officals { get; set; }

        public Dictionary<string, LookupEntry> CompetitionTypes { get; set; }

        public Dictionary<string, LookupEntry> AgeGroups { get; set; }

        public Dictionary<string, LookupEntry> StartClasses { get; set; }

        public Dictionary<string, LookupEntry> Sections { get; set; }

        /// <summary>
        /// The lookup tables come first, as a competition with a blank title builds it from them;
        /// officials and couples before the competitions, whose LoadData looks them up. A list or
        /// table that can't be opened throws. The temp folder is taken but not used here.
        /// </summary>
        public Model(string dataPath, string tempFolder, string infFilesFolder)
        {
            Instance = this;

            CompetitionTypes = LoadLookup(infFilesFolder + "\\TuArt.inf");
            AgeGroups = LoadLookup(infFilesFolder + "\\AltGr.inf");
            StartClasses = LoadLookup(infFilesFolder + "\\StKl.inf");
            Sections = LoadLookup(infFilesFolder + "\\Sektion.inf");

            Officals = new List<Offical>();
            foreach (var line in ReadLines(dataPath + "\\Fu.dat"))
            {
                Officals.Add(new Offical(line));
            }

            Couples = new List<Couple>();
            foreach (var line in ReadLines(dataPath + "\\Pa.dat"))
            {
                Couples.Add(new Couple(line));
            }

            Competitions = new List<Competition>();
            foreach (var line in ReadLines(dataPath + "\\Tu.dat"))
            {
                var data = TPSSplitter(line);
                Competitions.Add(new Competition(int.Parse(data[0]), data, dataPath));
            }

            foreach (var competition in Competitions)
            {
                competition.LoadData();
            }
        }

        /// <summary>
        /// Splits a TPS line at every ';' outside double quotes and drops the quotes, so
        /// 101;"Anna";"X;;X"; gives 101, Anna, X;;X and an empty last field.
        /// </summary>
        public static string[] TPSSplitter(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            foreach (var c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ';' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }

            fields.Add(field.ToString());
            return fields.ToArray();
        }

        /// <summary>
        /// Each row key;code;text is kept under its key; a later row with the same key replaces
        /// the earlier one.
        /// </summary>
        private static Dictionary<string, LookupEntry> LoadLookup(string file)
        {
            var table = new Dictionary<string, LookupEntry>();
            foreach (var line in ReadLines(file))
            {
                var data = TPSSplitter(line);
                table[data[0]] = new LookupEntry { Code = data[1], Text = data[2] };
            }

            return table;
        }

        private static List<string> ReadLines(string file)
        {
            var lines = new List<string>();
            var str = new StreamReader(file, Encoding.UTF7);
            while (!str.EndOfStream)
            {
                lines.Add(str.ReadLine());
            }

            str.Close();
            return lines;
        }
    }
}
