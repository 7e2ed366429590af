using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using FM26Studio.Models;

namespace FM26Studio.Services;

public sealed class StadiumImageMatch
{
    public string FullPath { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
}

/// <summary>
/// Picks the stadium picture shown behind the stand overlay. Pictures are files in ImageFolder:
/// one named after a stadium or club belongs to that ground; the generic ones are named by
/// capacity ("25000.png"), with "noc" added ("25000noc.png") for grounds without seated corners.
/// The program ships only a blank placeholder.
/// </summary>
public static class StadiumImageService
{
    private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg" };

    internal static string ImageFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets", "Stadiums");

    public static bool DetectHasSeatedCorners(IEnumerable<StadiumStand> stands)
        => stands.Any(s => s.IsCorner && s.IsInUse && s.IsSeated && s.Capacity > 0);

    public static StadiumImageMatch? GetBestMatch(uint totalCapacity, bool seatedCorners, string? clubName, string? stadiumName)
    {
        if (!Directory.Exists(ImageFolder)) return null;
        var files = Directory.GetFiles(ImageFolder)
            .Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (files.Count == 0) return null;

        string? own = files.FirstOrDefault(f => IsNamed(f, stadiumName)) ?? files.FirstOrDefault(f => IsNamed(f, clubName));
        if (own != null) return ToMatch(own);

        // Generic pictures: the right corner variant first, then the nearest capacity.
        var generic = new List<(string Path, bool NoCorners, uint Capacity)>();
        foreach (var f in files)
        {
            string name = Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
            bool noCorners = name.EndsWith("noc");
            if (uint.TryParse(noCorners ? name[..^3] : name, out uint capacity))
                generic.Add((f, noCorners, capacity));
        }
        if (generic.Count == 0) return ToMatch(files[0]);

        var best = generic
            .OrderBy(g => g.NoCorners == seatedCorners)
            .ThenBy(g => Math.Abs((long)g.Capacity - totalCapacity))
            .First();
        return ToMatch(best.Path);
    }

    public static BitmapImage? LoadBitmap(string path)
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            // OnLoad reads the whole file now, so the file is not kept open.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.UriSource = new Uri(path, UriKind.Absolute);
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }
        catch
        {
            return null;
        }
    }

    private static bool IsNamed(string file, string? name)
        => !string.IsNullOrWhiteSpace(name)
           && string.Equals(Path.GetFileNameWithoutExtension(file), name.Trim(), StringComparison.OrdinalIgnoreCase);

    private static StadiumImageMatch ToMatch(string path)
        => new StadiumImageMatch { FullPath = path, FileName = Path.GetFileName(path) };
}
