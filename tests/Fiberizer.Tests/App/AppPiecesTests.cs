/*
 * Checks four separate pieces against expected outcomes: parsing a report field's type text, the
 * tri-state checks and deep clone of a tag tree, filter parameters through XML and back with their
 * emptiness rules, and binary search and range look-ups on a sorted array. No test shares state
 * with another; each builds its own inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SharedCommons.Lists;
using Fiberizer.Dal;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.ViewModels;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.ViewModels.MoveDialog;
using Xunit;

namespace Fiberizer.Tests.App
{
    // Pieces of the program written from their callers: report fields' types, the tree of the move/copy dialogs, saved
    // filters, the sorted-list look-ups of the trace documents.
    public class AppPiecesTests
    {
        /// <summary>
        /// A name matching no kind, such as "colour", gives Unknown; "editable" followed by choices
        /// becomes Array, while "string" with choices stays String and is flagged as an array.
        /// </summary>
        [Theory]
        [InlineData("string", DynamicFieldType.String, false)]
        [InlineData("Number", DynamicFieldType.Number, false)]
        [InlineData("date", DynamicFieldType.Date, false)]
        [InlineData("editable", DynamicFieldType.Editable, false)]
        [InlineData("editable(a, b)", DynamicFieldType.Array, true)]
        [InlineData("string(SM, MM)", DynamicFieldType.String, true)]
        [InlineData("colour", DynamicFieldType.Unknown, false)]
        public void Report_field_types_are_read_with_their_choices(string type, DynamicFieldType expected, bool isArray)
        {
            var parsed = new DynamicFieldTypeParser(type);

            Assert.Equal(expected, parsed.DynamicFieldType);
            Assert.Equal(isArray, parsed.IsArray);
        }

        [Fact]
        public void Number_choices_are_numbers()
        {
            // Number choices come back as doubles, so "1310" must equal 1310d, not an int or a
            // string.
            Assert.Equal(new object[] { 1310d, 1550.5 }, new DynamicFieldTypeParser("number(1310, 1550.5)").ArrayValues);
        }

        [Fact]
        public void Checking_a_collection_checks_its_children_and_its_parent_shows_the_mix()
        {
            var root = new CheckableTagViewModel { Name = "root" };
            var a = new CheckableTagViewModel { Name = "a", Parent = root };
            var b = new CheckableTagViewModel { Name = "b", Parent = root };
            var a1 = new CheckableTagViewModel { Name = "a1", Parent = a };
            // Parent and Children are set separately here, so both directions of each link are
            // built by hand.
            root.Children.Add(a);
            root.Children.Add(b);
            a.Children.Add(a1);

            // Checking a reaches its child a1, while root, with b still unchecked, reads null, the
            // mixed state.
            a.CheckUncheck(true, true);
            Assert.True(a1.IsChecked);
            Assert.Null(root.IsChecked);

            // With both children checked, root reads true.
            b.IsChecked = true;
            Assert.True(root.IsChecked);

            // The clone is deep: unchecking a1 afterwards leaves its copy checked, and the copied
            // children point back to the cloned root.
            var clone = root.CloneRecursively();
            a1.IsChecked = false;
            Assert.True(clone.Children[0].Children[0].IsChecked);
            Assert.Same(clone, clone.Children[1].Parent);
        }

        [Fact]
        public void A_saved_filter_comes_back_from_its_xml()
        {
            var filter = new FilterParameters
            {
                FileNameParts = { "span" },
                NominalWaveLengths = { 1550 },
                FileTypeFilters = { FileType.Sor, FileType.Bidir },
                LastModificationPeriods = { new FilterParameters.DateTimePeriod { From = new DateTime(2024, 1, 1), To = new DateTime(2024, 2, 1) } }
            };

            var back = filter.ToXmlString().ToFilterParameters();

            Assert.Equal(new[] { (int)FileType.Sor, (int)FileType.Bidir }, back.FileTypeFilters.Select(x => (int)x));
            Assert.Equal(filter.LastModificationPeriods, back.LastModificationPeriods);
            Assert.False(back.IsEmpty());
            Assert.True(new FilterParameters().IsEmpty());
            // An empty string, a new filter and a period whose From lies after its To all count as
            // empty.
            Assert.True("".ToFilterParameters().IsEmpty());
            Assert.True(new FilterParameters.DateTimePeriod { From = new DateTime(2024, 2, 1), To = new DateTime(2024, 1, 1) }.IsEmpty());

            // Files of no relation are those not yet put on a cable.
            var ofNoRelation = new FilterParameters { RelationTypes = { RelationType.NoRelation } }.ToPredicate().Compile();
            Assert.True(ofNoRelation(new SorFile { LeftRelations = new List<Relation>(), RightRelations = new List<Relation>() }));
        }

        [Fact]
        public void Sorted_lists_give_an_items_place_and_a_range()
        {
            var xs = new[] { 1.0, 2.0, 4.0, 8.0 };

            // As with Array.BinarySearch, a missing value gives the complement of its insertion
            // point: 5.0 belongs at index 3, so the result is ~3, which is -4.
            Assert.Equal(2, BinarySearchUtils.BinarySearch(xs, 4.0, (x, y) => x.CompareTo(y)));
            Assert.Equal(~3, BinarySearchUtils.BinarySearch(xs, 5.0, (x, y) => x.CompareTo(y)));
            // With true both bounds are included, so 2..4 gives 2 and 4; with false they are
            // excluded, so 2..8 leaves only 4.
            Assert.Equal(new[] { 2.0, 4.0 }, BinarySearchUtils.InRange(xs, 2, 4, true, x => x));
            Assert.Equal(new[] { 4.0 }, BinarySearchUtils.InRange(xs, 2, 8, false, x => x));
            // Compared element by element with the given comparer: 8 and 8.0001 differ by under
            // 0.001, while arrays of different lengths are unequal.
            Assert.True(xs.Equal(new[] { 1.0, 2.0, 4.0, 8.0001 }, (x, y) => Math.Abs(x - y) < 0.001));
            Assert.False(xs.Equal(new[] { 1, 2, 4 }.Select(i => (double)i).ToArray(), (x, y) => x == y));
        }
    }
}
