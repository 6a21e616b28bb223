using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltador;

/// <summary>
/// Wraps Persian by words itself, because the label would wrap the display-ordered line and put
/// the end of a sentence on its first row. The size drops from MaxSize until the lines fit.
/// </summary>
public sealed class PersianParagraph : MonoBehaviour
{
    public string Source;
    public int MaxSize, MinSize;
    public void Refresh()
    {
        var label = GetComponent<Text>();
        var area = label.rectTransform.rect;
        var generator = new TextGenerator();
        int size = MaxSize;
        string lines;
        while (true)
        {
            var settings = new TextGenerationSettings { font = label.font, fontSize = size, fontStyle = label.fontStyle, lineSpacing = label.lineSpacing, scaleFactor = 1, richText = false, horizontalOverflow = HorizontalWrapMode.Overflow, verticalOverflow = VerticalWrapMode.Overflow };
            var rows = new List<string>();
            foreach (string paragraph in Source.Split('\n'))
            {
                // A word wider than the label stays whole on a row of its own.
                string row = "";
                foreach (string word in paragraph.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string trial = row == "" ? word : row + " " + word;
                    if (row != "" && generator.GetPreferredWidth(Persian.Shape(trial), settings) > area.width) { rows.Add(row); row = word; }
                    else row = trial;
                }
                rows.Add(row);
            }
            lines = string.Join("\n", rows);
            if (size <= MinSize || generator.GetPreferredHeight(Persian.Shape(lines), settings) <= area.height) break;
            size--;
        }
        // Best fit would let the label change the size and wrap the shaped rows again.
        label.resizeTextForBestFit = false;
        label.fontSize = size;
        label.text = Persian.Shape(lines);
        if (GetComponent<NastaliqOverlay>()) NastaliqOverlay.Set(label, lines);
    }
}
