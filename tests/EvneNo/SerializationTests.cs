/*
 * Checks that schedules and lists survive a write and read through the XML serializers: the
 * Serialize extension with Serializer.Deserialize, and XmlDataContractSerializer through both
 * Write/Read and Serialize/Deserialize. Each test builds an object, writes it, reads it back and
 * compares with Equal, so the outcome rests on the types' own equality. Empty input, or a root
 * element of another type, is expected to give null rather than an exception.
 */
using System;
using System.Collections.Generic;
using EvneNo.Scheduling;
using EvneNo.Serialization;
using Xunit;

namespace EvneNo.Tests {
    public class SerializationTests {
        [Fact]
        public void SerializerRoundTripsScheduleAsXml() {
            // The monthly part mixes a normal day with 32, which no month has, and two months, so
            // the round trip must keep list contents exactly as given. ScheduleType is expected to
            // come out as Monthly because only ScheduleByMonth is set.
            var schedule = new Schedule {
                StartBoundary = new DateTime(2024, 6, 1, 9, 0, 0), MaxRunTime = TimeSpan.FromMinutes(90),
                Repetition = new Repetition { Interval = TimeSpan.FromMinutes(30) },
                ScheduleByMonth = new ScheduleByMonth {
                    DaysOfMonth = new List<int> { 1, 32 }, Months = new List<Month> { Month.May, Month.December },
                    DayOfWeek = new DayOfWeekInMonth(DayOfWeekNumber.Last, DayOfWeek.Friday)
                }
            };
            var xml = schedule.Serialize();
            // The written XML must not declare the xsi namespace, so how the serializer writes
            // namespaces is part of what is checked.
            Assert.DoesNotContain("xmlns:xsi", xml);
            var back = Serializer.Deserialize<Schedule>(xml);
            Assert.Equal(schedule, back);
            Assert.Equal(ScheduleType.Monthly, back.ScheduleType);
            // Both a root element other than Schedule and an empty string must give null rather
            // than throw.
            Assert.Null(Serializer.Deserialize<Schedule>("<Other />"));
            Assert.Null(Serializer.Deserialize<Schedule>(""));
        }

        [Fact]
        public void DataContractRoundTripsInterfaceMember() {
            // Only ScheduleByWeek is set, so after the round trip ScheduleType must report Weekly
            // from that member alone.
            var schedule = new Schedule { ScheduleByWeek = new ScheduleByWeek { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Tuesday }, WeeksInterval = 3 } };
            var serializer = new XmlDataContractSerializer<Schedule>();
            var back = serializer.Read(serializer.Write(schedule));
            Assert.Equal(schedule, back);
            Assert.Equal(ScheduleType.Weekly, back.ScheduleType);
            Assert.Null(serializer.Read(""));
        }

        [Fact]
        public void ObjectSerializerKeepsSharedReferences() {
            var rule = new DayOfWeekInMonth(DayOfWeekNumber.First, DayOfWeek.Monday);
            var serializer = new XmlDataContractSerializer<List<DayOfWeekInMonth>>();
            // The same instance goes into the list twice, and Assert.Same below requires the
            // reader to restore one shared object rather than two equal copies, so object
            // references must survive in the XML.
            var back = serializer.Deserialize(serializer.Serialize(new List<DayOfWeekInMonth> { rule, rule }));
            Assert.Equal(rule, back[0]);
            Assert.Same(back[0], back[1]);
            // An empty byte array gives null rather than an exception.
            Assert.Null(serializer.Deserialize(new byte[0]));
        }
    }
}
