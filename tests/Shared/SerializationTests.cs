/*
 * Round-trips each sample through the binary ISerializable format. The sample is written with
 * SerializeOut, read into a new instance with SerializeIn, compared by reflection with AssertSame
 * and written again to check for identical bytes. Further tests check that Schema.CopyFrom leaves
 * source and copy with separate collections, that a negative byte length is refused, and that a
 * new FileContents reads back with an empty name and no bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using US.CloudServer;
using US.Todo;
using Xunit;

namespace Todo.Tests.Shared
{
    public class SerializationTests
    {
        public static IEnumerable<object[]> Objects()
        {
            yield return new object[] { Samples.Schema() };
            yield return new object[] { Samples.GroupSchema() };
            yield return new object[] { new TaskGroupInvitation(1, "user1", "u.png", new DateTime(2026, 5, 1), Samples.Group(3)) };
            yield return new object[] { new AccountMessage(8, 2, 1, "hello", new DateTime(2026, 5, 1), new DateTime(2026, 5, 2), "user2", "user1", "u.png") };
            // 100,000 bytes, with the byte cast cycling values 0 through 255, so the length prefix
            // and the payload are tested at a larger size.
            yield return new object[] { new FileContents { FileName = "big.bin", Bytes = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray() } };
        }

        [Theory]
        [MemberData(nameof(Objects))]
        public void ReadsBackWhatItWrote(ISerializable original)
        {
            byte[] bytes = Bytes(original);
            // Needs a public parameterless constructor on every tested type.
            var copy = (ISerializable)Activator.CreateInstance(original.GetType());
            using (var br = new BinaryReader(new MemoryStream(bytes)))
            {
                copy.SerializeIn(br);
                // The reader must stop exactly at the end, so SerializeIn consumes no more and no
                // less than SerializeOut produced.
                Assert.Equal(bytes.Length, br.BaseStream.Position);
            }
            AssertSame(original, copy);
            // Writing the copy again must reproduce the same bytes, which catches a field that is
            // read but not written back, or written in a different order.
            Assert.Equal(bytes, Bytes(copy));
        }

        [Fact]
        public void CopiedSchemaKeepsItsOwnCollections()
        {
            Schema source = Samples.Schema();
            var copy = new Schema();
            copy.CopyFrom(source);
            // A second CopyFrom into an already filled schema must still leave content equal to
            // the source, with no duplicates.
            copy.CopyFrom(source);
            AssertSame(source, copy);
            // Changing and clearing the copy must leave the source equal to a fresh sample, which
            // holds only if the copy's dictionaries, nested member dictionaries included, are not
            // the source's.
            copy.Members[3].Remove(1);
            copy.Clear();
            AssertSame(Samples.Schema(), source);
        }

        [Fact]
        public void FileContentsRefusesNegativeLength()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // Builds a stream of a file name followed by an Int32 length of -1.
            bw.Write("a.png");
            bw.Write(-1);
            ms.Position = 0;
            Assert.Throws<ArgumentOutOfRangeException>(() => new FileContents().SerializeIn(new BinaryReader(ms)));
        }

        [Fact]
        public void NullStringAndBytesTravelAsEmpty()
        {
            var copy = new FileContents();
            // A new FileContents is written unchanged, and reading it back must give an empty name
            // and an empty array.
            copy.SerializeIn(new BinaryReader(new MemoryStream(Bytes(new FileContents()))));
            Assert.Equal("", copy.FileName);
            Assert.Empty(copy.Bytes);
        }

        static byte[] Bytes(ISerializable value)
        {
            var ms = new MemoryStream();
            value.SerializeOut(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>
        /// Compares public values, through nested objects, dictionaries and lists.
        /// </summary>
        static void AssertSame(object expected, object actual)
        {
            // Keys are compared as ordered sequences, so dictionaries must also keep the same key
            // order. Values are then compared key by key.
            if (expected is IDictionary dictionary)
            {
                Assert.Equal(dictionary.Keys.Cast<object>(), ((IDictionary)actual).Keys.Cast<object>());
                foreach (object key in dictionary.Keys)
                {
                    AssertSame(dictionary[key], ((IDictionary)actual)[key]);
                }
            }
            else if (expected is IEnumerable list && !(expected is string))
            {
                object[] items = ((IEnumerable)actual).Cast<object>().ToArray();
                Assert.Equal(list.Cast<object>().Count(), items.Length);
                int i = 0;
                foreach (object item in list)
                {
                    AssertSame(item, items[i++]);
                }
            }
            else if (expected is ISerializable)
            {
                // Objects are compared property by property through reflection. IsDirty is
                // skipped, so a difference in it between original and copy does not fail the test.
                Assert.IsType(expected.GetType(), actual);
                foreach (var property in expected.GetType().GetProperties().Where(p => p.Name != "IsDirty"))
                {
                    AssertSame(property.GetValue(expected), property.GetValue(actual));
                }
            }
            else
            {
                // Leaf values such as dates, enums, numbers and strings are compared with Equals.
                Assert.Equal(expected, actual);
            }
        }
    }
}
