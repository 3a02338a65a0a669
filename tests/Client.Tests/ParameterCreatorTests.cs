/*
 * Checks ParameterCreator.StringToParameter, which turns a stored text value and a type code into
 * a typed Parameter carrying the given id. Type 1 gives a double, 2 an int, 3 a list of dictionary
 * ids, 4 a range split on ';', 5 a single dictionary id and 0 a string. Codes 3 and 5 are resolved
 * through cdn.kgtslownik to kslo_wszystkoplid, and text that is not a number is rejected with
 * FormatException.
 */
using System;
using System.Collections.Generic;
using FenlaVexClient.Parameters;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class ParameterCreatorTests
    {
        static T Value<T>(Parameter parameter)
        {
            Assert.Equal(7, parameter.id);
            // The cast fails if the creator picked a different generic type for the code, so each
            // assertion also checks the chosen type.
            return ((GenericParameter<T>)parameter).value;
        }

        [Fact]
        public void TypeCodes1To5GiveTypedValues()
        {
            TestDb.Use();
            int a = Services.NewId(), b = a + 1;
            TestDb.Scalar("INSERT INTO cdn.kgtslownik (kslo_id, kslo_wszystkoplid) VALUES (@p0, 501), (@p1, 502)", a, b);

            Assert.Equal(1.5, Value<double>(ParameterCreator.StringToParameter(7, "1.5", 1)));
            // "1,5" gives 15.0, not 1.5: the comma is not read as a decimal separator here.
            Assert.Equal(15.0, Value<double>(ParameterCreator.StringToParameter(7, "1,5", 1)));
            Assert.Equal(42, Value<int>(ParameterCreator.StringToParameter(7, "42", 2)));
            // "a, ,b" is split on commas; the blank middle item is dropped and a and b are mapped
            // through kgtslownik to 501 and 502.
            Assert.Equal(new List<int> { 501, 502 }, Value<List<int>>(ParameterCreator.StringToParameter(7, a + ", ," + b, 3)));
            var range = Value<Range>(ParameterCreator.StringToParameter(7, "10;20", 4));
            Assert.Equal(new[] { 10, 20 }, new[] { range.from, range.to });
            // A leading space and plus sign are accepted; b is then looked up and gives 502.
            Assert.Equal(502, Value<int>(ParameterCreator.StringToParameter(7, " +" + b, 5)));
            Assert.Equal("czerwony", Value<string>(ParameterCreator.StringToParameter(7, "czerwony", 0)));
        }

        [Fact]
        public void ADictionaryIdThatIsNoNumberNeverReachesTheSQL()
        {
            TestDb.Use();
            Assert.Throws<FormatException>(() => ParameterCreator.StringToParameter(7, "1 OR 1=1", 5));
            Assert.Throws<FormatException>(() => ParameterCreator.StringToParameter(7, "1,2) OR (1=1", 3));
        }
    }
}
