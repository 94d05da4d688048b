using System.Collections.Concurrent;
using System.Globalization;
using Peak.Tools.Tracker;

namespace Peak.Tools.Tests;

public class UtilityTests
{
    [Fact]
    public void Passwords_are_salted_hashed_and_validated()
    {
        var hash = PasswordHash.CreateHash("s3cret");
        var parts = hash.Split(':');

        Assert.Equal("1300000", parts[0]);
        Assert.Equal(20, Convert.FromBase64String(parts[2]).Length);
        Assert.True(PasswordHash.ValidatePassword("s3cret", hash));
        Assert.False(PasswordHash.ValidatePassword("s3cret!", hash));
        Assert.NotEqual(hash, PasswordHash.CreateHash("s3cret"));
        Assert.True(PasswordHash.ValidatePassword("pw", PasswordHash.CreateHash("pw", PasswordHash.IterationsForPerseus)));
    }

    [Fact]
    public async Task Sha256_and_md5_helpers_give_the_standard_digests()
    {
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", ShaHelper.GetSha256Hash("abc"));
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", await DbUploader.ComputeFileHashAsync(new MemoryStream("abc"u8.ToArray())));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc"u8.ToArray().GetMd5());
        Assert.Equal($"{new Guid(Convert.FromHexString("900150983cd24fb0d6963f7d28e17f72")).Normalize()}.jpeg", "abc"u8.ToArray().GetMd5FileName("JPEG"));
    }

    [Theory]
    [InlineData("fr", "fr-CA", "a.m.", "deux")]
    [InlineData("es-ES", "es-MX", "AM", "dos")]
    [InlineData("pt", "pt-BR", "AM", "dois")]
    [InlineData("zz", "en-CA", "AM", "two")]
    public void Languages_set_the_thread_culture_and_pick_strings(string language, string culture, string amDesignator, string localized)
    {
        var previous = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        try
        {
            LocalizationSystem.Language = language;
            LocalizationSystem.TimeFormat = "h:mm tt";

            Assert.Equal(culture, CultureInfo.CurrentCulture.Name);
            Assert.Equal(culture, CultureInfo.CurrentUICulture.Name);
            Assert.Equal(amDesignator, CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator);
            Assert.Equal("h:mm tt", LocalizationSystem.TimeFormat);
            Assert.Equal(localized, LocalizationSystem.GetLocalizedString(LocalizationSystem.Language, "two", "deux", "dos", "dois"));
        }
        finally
        {
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = previous;
        }
    }

    [Fact]
    public void Time_zones_resolve_windows_and_iana_ids_and_languages_are_listed()
    {
        Assert.Equal(TimeSpan.FromHours(-5), PeakTimeZoneInfo.GetTimeZoneInfo("Eastern Standard Time").BaseUtcOffset);
        Assert.Equal(TimeSpan.FromHours(-5), "America/Montreal".GetTimeZoneInfo().BaseUtcOffset);
        Assert.Same(TimeZoneInfo.Local, PeakTimeZoneInfo.GetTimeZoneInfo(null));
        Assert.True(PeakTimeZoneInfo.AreTimeZonesSimilar("Eastern Standard Time", "America/Toronto"));
        Assert.False(PeakTimeZoneInfo.AreTimeZonesSimilar("America/Montreal", "Europe/Paris"));
        Assert.False(PeakTimeZoneInfo.AreTimeZonesSimilar("America/Montreal", "Nowhere/Unknown"));

        Assert.Contains("fr", PeakCultureInfo.ValidLanguages);
        Assert.DoesNotContain("xx", PeakCultureInfo.ValidLanguages);
    }

    [Fact]
    public void Sql_builder_joins_segments_and_keeps_parameters_in_order()
    {
        var builder = new SqlQueryBuilder();
        builder.Append("SELECT * FROM Docs WHERE Type = ?", "form");
        builder.Append(" AND Id IN (?, ?)", new List<string> { "a", "b" });
        builder.Append(" AND Rev > ?", 3, 4L);
        builder.Append(" AND Name IS NOT ?", (string)null);
        builder.Append(" LIMIT ?", new[] { 10 });

        Assert.Equal("SELECT * FROM Docs WHERE Type = ? AND Id IN (?, ?) AND Rev > ? AND Name IS NOT ? LIMIT ?", builder.Query);
        Assert.Equal(new object[] { "form", "a", "b", 3, 4L, 10 }, builder.QueryParameters);
    }

    [Fact]
    public void Text_slips_are_mended()
    {
        Assert.False(((string)null).ContainsAny("a"));
        Assert.False("abc".ContainsAny());
        Assert.True("abc".ContainsAny("x", "b"));

        var parameters = "https://127.0.0.1/open?doc=1&readonly&token=a=b&doc=2".GetUrlParameters();
        Assert.Equal("2", parameters["doc"]);
        Assert.Equal(string.Empty, parameters["readonly"]);
        Assert.Equal("a=b", parameters["token"]);
        Assert.Empty("https://127.0.0.1/open".GetUrlParameters());
    }

    [Fact]
    public async Task Async_primitives_serialize_and_signal()
    {
        var locks = new ConcurrentDictionary<string, AsyncMutex>();
        var inside = 0;
        var maximum = 0;
        await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Run(async () =>
        {
            using (await locks.LockByKeyAsync("doc"))
            {
                maximum = Math.Max(maximum, Interlocked.Increment(ref inside));
                await Task.Delay(5);
                Interlocked.Decrement(ref inside);
            }
        })));
        Assert.Equal(1, maximum);

        var autoReset = new AsyncAutoResetEvent();
        autoReset.Set();
        autoReset.Set();
        Assert.True(await autoReset.WaitAsync(100));
        Assert.False(await autoReset.WaitAsync(50));

        var manualReset = new AsyncManualResetEvent(false);
        Assert.False(await manualReset.WaitAsync(50));
        manualReset.Set();
        Assert.True(await manualReset.WaitAsync(50));
        Assert.True(await manualReset.WaitAsync(50));
        manualReset.Reset();
        Assert.False(await manualReset.WaitAsync(50));

        var set = new ConcurrentHashSet<string>();
        Assert.True(set.Add("a"));
        Assert.False(set.Add("a"));
        Assert.True(set.Remove("a"));
        Assert.Equal(0, set.Count);

        var failures = new ConcurrentQueue<Exception>();
        await PeakTask.Run(() => throw new InvalidOperationException("boom"), e => failures.Enqueue(e));
        await PeakTask.RunLong(() => throw new IOException("long"), e => failures.Enqueue(e));
        Assert.Equal(new[] { "boom", "long" }, failures.Select(e => e.Message));
    }

    [Fact]
    public async Task Timer_ticks_until_stopped_and_once_without_auto_reset()
    {
        var ticks = 0;
        using var timer = new PeakTimer(20, () => Interlocked.Increment(ref ticks));
        timer.Start();
        await Task.Delay(200);
        timer.Stop();
        var stoppedAt = ticks;
        await Task.Delay(100);
        Assert.InRange(stoppedAt, 2, 12);
        Assert.Equal(stoppedAt, ticks);
        Assert.False(timer.Enabled);

        var once = 0;
        using var single = new PeakTimer(20, () => Interlocked.Increment(ref once), autoReset: false);
        single.Start();
        await Task.Delay(150);
        Assert.Equal(1, once);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void Byte_array_builder_assembles_chunks_in_each_pooling_mode(int mode)
    {
        using var builder = mode switch
        {
            0 => new ByteArrayBuilder(),
            1 => new ByteArrayBuilder(true),
            _ => new ByteArrayBuilder(100000L, 1025)
        };

        if (mode == 0)
        {
            Assert.Throws<InvalidOperationException>(() => builder.TakeBuffer(4));
            builder.Append(new byte[] { 3, 4, 99 }, 2);
        }
        else
        {
            var buffer = builder.TakeBuffer(4);
            buffer[0] = 3;
            buffer[1] = 4;
            builder.Append(buffer, 2);
        }
        builder.InsertAtBeginning(new byte[] { 1, 2 });
        builder.Append(new byte[] { 5 });

        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, builder.ToArray());
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, builder.ToArray(true));
        builder.Clear();
        Assert.Empty(builder.ToArray());
    }

    [Fact]
    public void Tracked_operations_are_written_to_the_tracker_file()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "tracker.txt");
        var output = new FileCustomTrackerOutput(path);
        TimeTracker.AddOutput(output);
        try
        {
            TimeTracker.Start("cp1 replicator.GetChanges", "replicator.GetChanges");
            TimeTracker.Stop("cp1 replicator.GetChanges", new Dictionary<string, string> { ["docs"] = "3" }, new Dictionary<string, double>());
            TimeTracker.Stop("never started");
            output.Print("True in Save");

            var lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            Assert.EndsWith("Start replicator.GetChanges (cp1 replicator.GetChanges)", lines[0]);
            Assert.Matches(@"Stop replicator\.GetChanges \(cp1 replicator\.GetChanges\) \d+ ms docs=3$", lines[1]);
            Assert.EndsWith("True in Save", lines[2]);
        }
        finally
        {
            TimeTracker.RemoveOutput(output);
            Directory.Delete(Path.GetDirectoryName(path)!, true);
        }
    }

    [Fact]
    public void Attachment_values_and_folder_item_names_are_split_and_numbered()
    {
        var values = Peak.Tools.Attachments.AttachmentValueHelper.SplitValues("a b.jpg + c.png!form1 + d.mp4");
        Assert.Equal(new[] { "a b.jpg", "c.png!form1", "d.mp4" }, values);
        Assert.Equal("a b.jpg + c.png!form1 + d.mp4", Peak.Tools.Attachments.AttachmentValueHelper.JoinValues(values));
        Assert.Null(Peak.Tools.Attachments.AttachmentValueHelper.JoinValues(Array.Empty<string>()));
        Assert.Equal(new HashSet<string> { "a b.jpg", "c.png", "d.mp4" }, Peak.Tools.Attachments.AttachmentValueHelper.ExtractFileNamesFromValues(new[] { "a b.jpg + c.png!form1", "d.mp4" }));

        var names = new FolderItemNameHelper();
        Assert.Equal(new[] { "a.txt", "a (1).txt", "a (2).txt", "b" }, new[] { "a.txt", "a.txt", "a.txt", "b" }.Select(names.GetUniqueName));
        Assert.Throws<ArgumentException>(() => names.GetUniqueName("dir/a.txt"));
    }
}
