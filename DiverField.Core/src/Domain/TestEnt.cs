/*
 * A minimal auto-incremented entity whose TimeSpan defaults to one second when constructed.
 */
using SQLite.Net.Attributes;
using System;

namespace DiverField.Core.Domain
{
    public class TestEnt : Entity<int>
    {
        [AutoIncrement]
        public override int Id { get; set; }

        public TimeSpan TimeSpan { get; set; } = TimeSpan.FromSeconds(1);
    }
}
