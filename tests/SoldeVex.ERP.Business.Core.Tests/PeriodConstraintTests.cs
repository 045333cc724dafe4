/*
 * Exercises how saves through the data dictionary service keep an employee's dated periods in
 * try_emp_main from overlapping. Each test declares a constraint with TestDictionary.Create, seeds
 * rows with Existing, then creates, updates or deletes a period. It then compares the result with
 * Rows.Emp, which lists an employee's rows as sequence|start|end|name joined by ';'. Dates are
 * yyyymmdd integers, and every seeded row is named old, so rows the save writes itself stand out
 * as new or moved.
 */
using System.Collections.Generic;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    public class PeriodConstraintTests
    {
        public PeriodConstraintTests()
        {
            TestDatabase.Create();
        }

        /// <summary>
        /// Seeds one stored period for instance 00000; DITEM tells an employee's periods apart, and
        /// the name stays old unless the save rewrites the row itself.
        /// </summary>
        private static void Existing(string empid, string item, int sequence, int start, int end)
        {
            TestDatabase.Exec("INSERT INTO try_emp_main (instance, empid, sequence, start_date, end_date, employee_name, DITEM) VALUES ('00000', @empid, @sequence, @start, @end, 'old', @item)",
                new DBParameter("@empid", empid), new DBParameter("@sequence", sequence), new DBParameter("@start", start), new DBParameter("@end", end), new DBParameter("@item", item));
        }

        /// <summary>
        /// Builds the key row of a period; the name-value pairs in more, such as sequence or
        /// employee_name, are appended to it.
        /// </summary>
        private static List<V_DataCollection> Period(string empid, string item, int start, int end, params object[] more)
        {
            List<V_DataCollection> row = Rows.Row("instance", "00000", "empid", empid, "DITEM", item, "start_date", start, "end_date", end);
            row.AddRange(Rows.Row(more));
            return row;
        }

        /// <summary>
        /// Updates the period found by its old key row to the new dates and renames it moved, so
        /// its own row can be told apart from the neighbours the save reshapes.
        /// </summary>
        private static SolreraResult MovePeriod(string empid, string item, int start, int end, int newStart, int newEnd)
        {
            return TestDictionary.Service().InsertRecordGrid(null, Rows.List(Period(empid, item, start, end)),
                Rows.List(Rows.Row("start_date", newStart, "end_date", newEnd)), Rows.List(Rows.Row("employee_name", "moved")), null);
        }

        private static void AssertSaved(SolreraResult result)
        {
            // A save counts as accepted when it reports no messages.
            Assert.Empty(result.messages);
        }

        [Fact]
        public void N1Create_CutsSplitsDeletesAndClosesTheGap()
        {
            TestDictionary.Create("N1", "sequence", "instance,empid,start_date,end_date,DITEM");
            Existing("CUT", "A", 1, 20240101, 20241231);
            Existing("SPLIT", "A", 1, 20240101, 20241231);
            Existing("COVER", "A", 2, 20240301, 20240331);
            Existing("GAP", "A", 2, 20230101, 20230630);
            Existing("SAME", "A", 1, 20240101, 20241231);
            Existing("LASTDAY", "A", 1, 20240701, 20240701);

            AssertSaved(TestDictionary.Create(Period("CUT", "B", 20240701, 20251231, "sequence", 0, "employee_name", "new")));
            AssertSaved(TestDictionary.Create(Period("SPLIT", "B", 20240401, 20240630, "sequence", 0, "employee_name", "new")));
            AssertSaved(TestDictionary.Create(Period("COVER", "B", 20240101, 20241231, "sequence", 0, "employee_name", "new")));
            AssertSaved(TestDictionary.Create(Period("GAP", "B", 20240101, 20241231, "sequence", 0, "employee_name", "new")));
            AssertSaved(TestDictionary.Create(Period("SAME", "B", 20240101, 20240630, "sequence", 0, "employee_name", "new")));
            AssertSaved(TestDictionary.Create(Period("LASTDAY", "B", 20240101, 20240701, "sequence", 0, "employee_name", "new")));

            // CUT: the new period starting 20240701 ends the old one at 20240630. SPLIT: the new
            // period 20240401-20240630 leaves old pieces on both sides. COVER: the old March
            // period lies inside the new year and is deleted.
            Assert.Equal("1|20240101|20240630|old;1|20240701|20251231|new", Rows.Emp("CUT"));
            Assert.Equal("1|20240101|20240331|old;1|20240401|20240630|new;1|20240701|20241231|old", Rows.Emp("SPLIT"));
            Assert.Equal("1|20240101|20241231|new", Rows.Emp("COVER"));
            // GAP: the old period ending 20230630 is stretched to 20231231 to meet the new start
            // and keeps its sequence 2. SAME: a new period sharing the old start pushes the old
            // one to begin 20240701. LASTDAY: the one-day old period on 20240701 falls inside the
            // new end and is removed.
            Assert.Equal("2|20230101|20231231|old;1|20240101|20241231|new", Rows.Emp("GAP"));
            Assert.Equal("1|20240101|20240630|new;1|20240701|20241231|old", Rows.Emp("SAME"));
            Assert.Equal("1|20240101|20240701|new", Rows.Emp("LASTDAY"));
        }

        [Fact]
        public void N3Create_GivesTheNextSequenceOfTheKey()
        {
            TestDictionary.Create("N3", "sequence", "instance,empid,start_date");
            Existing("E1", "A", 1, 20230101, 20231231);
            Existing("E1", "B", 4, 20240101, 20241231);
            Existing("E2", "C", 9, 20240101, 20241231);

            AssertSaved(TestDictionary.Create(Period("E1", "D", 20250101, 20251231, "employee_name", "new")));

            // The new sequence is the highest one of E1 plus one, 4 + 1 = 5; E2's 9 does not
            // count, and neither do the differing DITEM values.
            Assert.Equal("1|20230101|20231231|old;4|20240101|20241231|old;5|20250101|20251231|new", Rows.Emp("E1"));
        }

        [Fact]
        public void N1Delete_LetsThePreviousPeriodRunToTheDeletedEnd()
        {
            TestDictionary.Create("N1", "sequence", "instance,empid,start_date,end_date,DITEM");
            Existing("E1", "A", 1, 20230101, 20231231);
            Existing("E1", "B", 1, 20240101, 20241231);
            Existing("E1", "C", 1, 20250101, 20251231);

            // Only the last argument, the rows to delete, is filled; the deleted key carries its
            // sequence.
            AssertSaved(TestDictionary.Service().InsertRecordGrid(null, null, null, null, Rows.List(Period("E1", "B", 20240101, 20241231, "sequence", 1))));

            // The 2023 period now runs to 20241231, the deleted period's end, so no gap is left
            // before the 2025 period.
            Assert.Equal("1|20230101|20241231|old;1|20250101|20251231|old", Rows.Emp("E1"));
        }

        [Fact]
        public void N1Update_CutsMovesOrDeletesTheNeighboursThatTheNewPeriodOverlaps()
        {
            // No sequence column is named here, so the seeded sequences stay as they are.
            TestDictionary.Create("N1", null, "instance,empid,start_date,end_date,DITEM");
            Existing("CUT", "A", 1, 20230101, 20231231);
            Existing("CUT", "B", 2, 20240101, 20241231);
            Existing("MOVE", "B", 1, 20240101, 20240630);
            Existing("MOVE", "C", 2, 20240701, 20241231);
            Existing("LASTDAY", "B", 1, 20240101, 20240630);
            Existing("LASTDAY", "C", 2, 20240701, 20240701);

            AssertSaved(MovePeriod("CUT", "B", 20240101, 20241231, 20230701, 20241231));
            AssertSaved(MovePeriod("MOVE", "B", 20240101, 20240630, 20240701, 20240930));
            AssertSaved(MovePeriod("LASTDAY", "B", 20240101, 20240630, 20240101, 20240701));

            // CUT: moving B back to 20230701 cuts A to 20230630. MOVE: B moved onto
            // 20240701-20240930 pushes C to start at 20241001. LASTDAY: B stretched to 20240701
            // covers C's single day, and C is deleted.
            Assert.Equal("1|20230101|20230630|old;2|20230701|20241231|moved", Rows.Emp("CUT"));
            Assert.Equal("1|20240701|20240930|moved;2|20241001|20241231|old", Rows.Emp("MOVE"));
            Assert.Equal("1|20240101|20240701|moved", Rows.Emp("LASTDAY"));
        }

        [Fact]
        public void N1Create_FailsWhenTheRestOfASplitPeriodCannotBeStored()
        {
            TestDictionary.Create("N1", "sequence", "instance,empid,start_date,end_date,DITEM");
            Existing("E1", "A", 1, 20240101, 20241231);
            Existing("E1", "C", 1, 20240701, 20240701);

            // Splitting A around 20240401-20240630 is expected to report messages here, because C
            // already holds the single day 20240701.
            Assert.NotEmpty(TestDictionary.Create(Period("E1", "B", 20240401, 20240630, "sequence", 0, "employee_name", "new")).messages);

            // Both rows are unchanged, so no part of the rejected save remains.
            Assert.Equal("1|20240101|20241231|old;1|20240701|20240701|old", Rows.Emp("E1"));
        }
    }
}
