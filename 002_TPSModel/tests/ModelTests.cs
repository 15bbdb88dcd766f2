/*
 * Tests of the TPSModel jobs: loading a tournament folder through Model, and check-in through
 * CheckinCompetitionList and SaveStartList. Every test writes a small folder of its own with the
 * same folder + "\\name" paths that the library reads. Model.Instance is static, so the tests
 * run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using TPSModel;
using TPSModel.Enumerations;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TPSModel.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test gets its own folder from the
    /// constructor, and Dispose removes it afterwards.
    /// </summary>
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance's folder name
        /// differs from every other.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tps-" + Guid.NewGuid().ToString("N"));
        private readonly string _data;
        private readonly string _inf;

        public ModelTests()
        {
            _data = Path.Combine(_root, "data");
            _inf = Path.Combine(_root, "inf");
            Directory.CreateDirectory(_data);
            Directory.CreateDirectory(_inf);

            // The lookup keys E, I, S and St are the codes that the first Tu.dat row uses. The
            // second row's codes X, Y, Z and W are in no table, which gives the "unknown" texts
            // checked in CompetitionWithoutFilesAndWithUnknownCodes.
            Write(_inf, "TuArt.inf", "E;EZ;Single");
            Write(_inf, "AltGr.inf", "I;Hgr;Adult");
            Write(_inf, "StKl.inf", "S;S;S class");
            Write(_inf, "Sektion.inf", "St;Std;Standard");

            // Official B's MIN field is empty, which the first test expects to load as 0.
            Write(_data, "Fu.dat", "A;Hans;Meier;GER;111", "B;Eva;Berg;AUT;", "C;Olaf;Stein;GER;333");
            Write(_data, "Pa.dat",
                  "101;;\"Carl\";\"Dean\";\"Anna\";\"Bell\";;\"GER\";;;;\"10_20\";",
                  "102;;\"Max\";\"Roth\";\"Ida\";\"Lang\";;\"AUT\";;;;\"30_40\";",
                  "103;;\"Tom\";\"Wolf\";\"Lea\";\"Hahn\";;\"GER\";;;;;");
            // In the first row, field 1 is the title, 2 the type, 3 the section, 5 the age group,
            // 6 the start class, 9 the stars and 24 the WDSF id. The second row leaves the title
            // blank, so the competition builds one from its codes.
            Write(_data, "Tu.dat",
                  Row(25, 0, "1", 1, "\"Open Standard\"", 2, "E", 3, "St", 5, "I", 6, "S", 9, "2", 20, "2026-05-01 10:00", 24, "4711"),
                  Row(25, 0, "2", 2, "X", 3, "Y", 5, "Z", 6, "W"));

            // Only competition 1 gets files, named with its id padded to four digits; the rows of
            // Tanz.dat set the dance order LW, T.
            Write(_data, "0001Tanz.dat", "LW;", "T;");
            // C's role XX keeps C out of Judges, so only A and B are expected there, both as
            // "Adjudicator". In Fo.dat, CM is expected to become "Chairman" and the unknown ZZ an
            // empty role.
            Write(_data, "0001Wr.dat", "A;WR;", "B;WR;", "C;XX;");
            Write(_data, "0001Fo.dat", "C;CM;", "A;ZZ;");
            // From these two files the asserts expect State "Final", CheckinAllowed true and
            // TPSAllowed false.
            Write(_data, "0001Ckp.dat", "1;V;", "1;E;");
            Write(_data, "0001TdCtrl.dat", "0;0;0;0;0;0;0;0;.T.;0;.F.;");
            // Field 9 holds each couple's last round. Couple 999 is in Pa.dat nowhere, so its row
            // is expected to be skipped, and 103 starts as excused.
            Write(_data, "0001Sl.dat",
                  StartRow(101, 1, "-", "\"E;1;\"", "1"),
                  StartRow(102, 2, "-", "\"Z;1;\"", "3"),
                  StartRow(103, 3, "E", "\" ;\"", ""),
                  StartRow(999, 4, "-", "\"V;1;\"", ""));
            // The rounds files have one row per dance in Tanz.dat order. In RlZ1, LW has 101 and
            // 102 and T only 101, so round "2" qualifies 2 and its T group holds one competitor.
            Write(_data, "0001RlV1.dat", "1;\"101;102;103;\"", "1;\"101;102;103;\"");
            Write(_data, "0001RlV2.dat", "1;\"102;\"", "1;\"102;\"");
            Write(_data, "0001RlZ1.dat", "1;\"101;102;\"", "1;\"101;\"");
            // For couple 101, the crosses give 3 round-1 marks, A twice and B once. The final has
            // 4 places.
            Write(_data, "0001WtV1.dat", "101;V;2;A;\"X;X\";0;B;\"X;\";0;");
            Write(_data, "0001WtE1.dat", "101;E;2;A;\"1;2\";0;B;\"1;1\";0;");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void LoadsCompetitionsCouplesOfficialsAndRounds()
        {
            var model = Load();

            // The constructor sets Instance to the model it builds.
            Assert.Same(model, Model.Instance);
            Assert.Equal(new[] { 101, 102, 103 }, model.Couples.Select(c => c.Id));
            Assert.Equal("Hans Meier", model.Officals[0].Name);
            Assert.Equal(111, model.Officals[0].MIN);
            Assert.Equal(0, model.Officals[1].MIN);

            var comp = model.Competitions[0];
            Assert.Equal(new object[] { 1, "Open Standard", "Single", "Adult", "Hgr", "S class", "Standard", "4711", 2 },
                         new object[] { comp.Id, comp.Title, comp.Type, comp.AgeGroup, comp.AgeGroupGerman, comp.StartClass, comp.Section, comp.WDSF_Id, comp.Stars });
            Assert.Equal(new[] { "LW", "T" }, comp.Dances);
            Assert.Equal(new[] { "A", "B" }, comp.Judges.Select(j => j.Offical.Sign));
            Assert.All(comp.Judges, j => Assert.Equal("Adjudicator", j.Role));
            Assert.Equal(new[] { "Chairman", "" }, comp.Officals.Select(o => o.Role));
            Assert.Equal("Final", comp.State);
            Assert.True(comp.CheckinAllowed);
            Assert.False(comp.TPSAllowed);

            // The row of the unknown couple 999 is skipped.
            Assert.Equal(new[] { 1, 2, 3 }, comp.Couples.Select(c => c.Number));
            Assert.Equal(new[] { CoupleState.Dancing, CoupleState.Dancing, CoupleState.Excused }, comp.Couples.Select(c => c.State));
            Assert.Equal(new[] { "F", "2", "" }, comp.Couples.Select(c => c.LastRound));
            Assert.Equal(3, comp.Couples[1].PlaceFrom);
            // Loading also links each couple back to the competitions it starts in.
            Assert.Same(comp, model.Couples[0].Competitions.Single());

            Assert.Equal(new[] { "1", "R", "2", "F" }, comp.Rounds.Select(r => r.WDSF_Name));
            Assert.Equal(new[] { "1. Round", "Redance", "2. Round", "Final" }, comp.Rounds.Select(r => r.Title));
            Assert.Equal(new[] { RoundType.Qualification, RoundType.Redance, RoundType.Qualification, RoundType.Final }, comp.Rounds.Select(r => r.Type));
            Assert.Equal(new[] { 3, 1, 2, 1 }, comp.Rounds.Select(r => r.Qualified.Count));
            // Only 101 has last round "F", so it alone qualifies for the final.
            Assert.Equal(101, comp.Rounds[3].Qualified.Single().Couple.Id);
            Assert.Single(comp.Rounds[2].Couples["T"].Single());

            var results = comp.Couples[0].Results;
            Assert.Equal(new[] { "1", "F" }, results.Keys);
            Assert.Equal(3, results["1"].Count);
            Assert.Equal(new[] { "A:LW:1", "A:T:2", "B:LW:1", "B:T:1" }, results["F"].Select(m => m.Judge.Sign + ":" + m.Dance + ":" + m.Value));
        }

        [Fact]
        public void CheckinChangesStateAndSavesTheStartList()
        {
            var model = Load();
            var couple = model.Couples.Single(c => c.Id == 103);
            // The start-list rows are kept before check-in, so the rows written back can be
            // compared with them field by field.
            var rows = model.Competitions[0].Couples.Select(c => c.RawData).ToList();

            var list = new CheckinCompetitionList(model.Competitions, couple);
            // There is one entry per competition. Couple 103 has no start in competition 2, so
            // that entry has no competitor.
            Assert.Equal(2, list.Count);
            Assert.Null(list[1].Competitor);
            foreach (var entry in list.Where(e => e.Competitor != null))
            {
                entry.Competitor.State = CoupleState.Dancing;
                entry.Competition.SaveStartList();
            }

            // A fresh Model reads the files again, so these asserts prove the start list was
            // written to disk and not only changed in memory.
            var comp = Load().Competitions[0];
            Assert.Equal(new[] { CoupleState.Dancing, CoupleState.Dancing, CoupleState.Dancing }, comp.Couples.Select(c => c.State));
            // Only field 6 of the checked-in couple may change; every other field and the last
            // rounds must come back as they were.
            rows[2][6] = "-";
            Assert.Equal(rows, comp.Couples.Select(c => c.RawData));
            Assert.Equal(new[] { "F", "2", "" }, comp.Couples.Select(c => c.LastRound));
            Assert.True(File.Exists(string.Format(_data + "\\Touch.TuStl.0001.{0}.dat", Environment.MachineName)));
        }

        [Fact]
        public void CompetitionWithoutFilesAndWithUnknownCodes()
        {
            // Competition 2 has no files of its own, and loading is expected to give empty lists
            // rather than throw.
            var comp = Load().Competitions[1];

            Assert.Equal("unknown type unknown Age Group unknown section", comp.Title);
            Assert.Equal("unknown start class", comp.StartClass);
            Assert.Equal("-", comp.AgeGroupGerman);
            Assert.Equal("-", comp.StartClassGerman);
            Assert.Equal("", comp.State);
            Assert.Empty(comp.Dances);
            Assert.Empty(comp.Couples);
            Assert.Empty(comp.Rounds);
            Assert.False(comp.CheckinAllowed);
        }

        [Fact]
        public void MissingListOrTableThrows()
        {
            File.Delete(_inf + "\\StKl.inf");
            Assert.Throws<FileNotFoundException>(() => Load());

            // StKl.inf is restored first, so the second throw can only come from the missing
            // Pa.dat.
            Write(_inf, "StKl.inf", "S;S;S class");
            File.Delete(_data + "\\Pa.dat");
            Assert.Throws<FileNotFoundException>(() => Load());
        }

        /// <summary>
        /// Worked cases: V with 1 keeps "1", E gives "F", Z with 3 gives "4", and a round number
        /// that is not a number, a blank or an empty field gives "".
        /// </summary>
        [Theory]
        [InlineData("\"V;1;\"", "1")]
        [InlineData("\"E;1;\"", "F")]
        [InlineData("\"Z;3;\"", "4")]
        [InlineData("\"Z;x;\"", "")]
        [InlineData("\" ;\"", "")]
        [InlineData("", "")]
        public void LastRoundGivesTheRoundKey(string field9, string lastRound)
        {
            Write(_data, "0001Sl.dat", StartRow(101, 1, "-", field9, ""));

            Assert.Equal(lastRound, Load().Competitions[0].Couples.Single().LastRound);
        }

        [Fact]
        public void MarksCountCrossesInEveryRoundAndPlacesOnlyInTheFinal()
        {
            // This replaces WtE1.dat, so only couple 102 has final marks. In WtZ1, A's place 1 in
            // LW is dropped, A's cross in T becomes value 1, and B's 0 gives no mark.
            Write(_data, "0001WtZ1.dat", "102;Z;2;A;\"1;X\";0;B;\"0\";0;");
            Write(_data, "0001WtE1.dat", "102;E;1;A;\"X;2\";0;");

            var results = Load().Competitions[0].Couples[1].Results;

            Assert.Equal(new[] { "2", "F" }, results.Keys);
            Assert.Equal(new[] { "A:T:1" }, results["2"].Select(m => m.Judge.Sign + ":" + m.Dance + ":" + m.Value));
            // In the final, the cross in LW is also counted as 1, and the place 2 in T is kept.
            Assert.Equal(new[] { "A:LW:1", "A:T:2" }, results["F"].Select(m => m.Judge.Sign + ":" + m.Dance + ":" + m.Value));
        }

        [Fact]
        public void SplitterKeepsQuotedSemicolons()
        {
            // The quoted semicolons stay in their field, and the trailing ';' gives an empty last
            // field.
            Assert.Equal(new[] { "101", "Anna", "X;;X", "" }, Model.TPSSplitter("101;\"Anna\";\"X;;X\";"));
            // A pair of quotes with nothing between them gives an empty field.
            Assert.Equal(new[] { " ;", "" }, Model.TPSSplitter("\" ;\";\"\""));
        }

        private Model Load()
        {
            // The test root serves as the temp folder, which the model takes but doesn't use.
            return new Model(_data, _root, _inf);
        }

        private static void Write(string folder, string name, params string[] lines)
        {
            // Paths are joined with a backslash, as the library joins them, so the library finds
            // the files under the same names.
            File.WriteAllLines(folder + "\\" + name, lines);
        }

        /// <summary>
        /// A start-list row: couple id, number, a club name with non-ASCII letters, state (field 6),
        /// star 0, last round (field 9) and place from and to, with a ';' after every field as TPS
        /// writes it.
        /// </summary>
        private static string StartRow(int couple, int number, string state, string lastRound, string place)
        {
            // Fields 13 and 14 both take the place, so a couple's place from and place to are
            // always equal in these tests.
            return Row(15, 0, couple.ToString(), 1, number.ToString(), 3, "TC Grün-Weiß", 6, state, 7, "0", 9, lastRound, 13, place, 14, place);
        }

        /// <summary>
        /// Builds count fields, all empty, then sets each index and value pair. The pairs must
        /// alternate int and string, else the casts throw. For example, Row(3, 1, "a") gives
        /// ";a;;", which TPSSplitter reads back as four fields.
        /// </summary>
        private static string Row(int count, params object[] indexAndValue)
        {
            var fields = Enumerable.Repeat("", count).ToArray();
            for (int i = 0; i < indexAndValue.Length; i += 2)
            {
                fields[(int)indexAndValue[i]] = (string)indexAndValue[i + 1];
            }

            // The extra ';' matches TPS rows, which end every field with one.
            return string.Join(";", fields) + ";";
        }
    }
}
