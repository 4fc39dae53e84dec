using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using JetBrains.Annotations;
using Silhouette.Common;
using Silhouette.Common.Util;
using Silhouette.Reports.Framework.Layout;
using Silhouette.Reports.Framework.Layout.Containers;
using Silhouette.Reports.Framework.Layout.Elements;
using Silhouette.Reports.Framework.Layout.Markers;

namespace Silhouette.Reports.Framework.Renderer;

/// <summary>
/// Class in charge of rendering output.
/// </summary>
public abstract class Renderer : IRenderer
{
    private readonly TemplateCollection templates;
    private readonly object data;

    private Element page;
    private Container contents;

    private int currentPageHeight;

    /// <summary>
    /// Occurs when a page of a report is completed.
    /// </summary>
    public event EventHandler<PageCompletedEventArgs> PageCompleted;

    /// <summary>
    /// Special cased renderer.
    /// </summary>
    /// <param name="data">The embedded resource name of the template.</param>
    /// <param name="templateData">The template Data.</param>
    /// <param name="dateFormatString">The date format string.</param>
    /// <param name="dateTimeFormatString">The date time format string.</param>
    /// <param name="lengthUnits">The length units.</param>
    /// <param name="areaUnits">The area units.</param>
    /// <param name="depthUnits">The depth units.</param>
    /// <param name="volumeUnits">The volume units.</param>
    /// <param name="dynamicImages">The images to be used in the template engine.</param>
    protected Renderer(object data, Stream templateData, string dateFormatString, string dateTimeFormatString, MeasurementUnit lengthUnits, MeasurementUnit areaUnits, MeasurementUnit depthUnits, MeasurementUnit volumeUnits, Dictionary<string, Bitmap> dynamicImages)
    {
        this.data = data;

        // The data object must expose a public instance property named Context of type
        // TextTemplateContext. If it does not, GetDefaultContext throws.
        templates = new TemplateCollection(templateData, dateFormatString, dateTimeFormatString, lengthUnits, areaUnits, depthUnits, volumeUnits, dynamicImages, GetDefaultContext(data));
    }

    private static TextTemplateContext GetDefaultContext(object data)
    {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
        Type t = data.GetType();

        PropertyInfo contextProperty = t.GetProperty(@"Context", flags);
        return (TextTemplateContext)contextProperty.GetValue(data, null);
    }

    /// <summary>
    /// Gets the template collection used for this rendering process.
    /// </summary>
    /// <value>The template collection.</value>
    protected TemplateCollection Templates => templates;

    /// <summary>
    /// Adds a new element name to the template collection.
    /// </summary>
    /// <param name="elementName">Name of the element.</param>
    /// <param name="elementType">Type of the element.</param>
    public void AddElementType(string elementName, Type elementType)
    {
        if (String.IsNullOrEmpty(elementName))
        {
            throw new System.ArgumentException("Element name can not be null or empty.", "elementName");
        }

        if ((elementType is null) || !elementType.IsSubclassOf(typeof(Element)))
        {
            throw new System.ArgumentException("Element type must be a subclass of 'Element'.", "elementType");
        }

        Templates.AddElementType(elementType, elementName);
    }

    private IEnumerable<Element> EnumerateOver(Element elem)
    {
        // Sections are flattened into one element sequence. A bookmarked section is framed by a
        // Bookmark marker with its name and a closing marker with an empty name, and nested
        // sections produce nested pairs.
        if (elem is Section)
        {
            if (!String.IsNullOrEmpty(((Section)elem).Bookmark))
            {
                yield return new Bookmark(((Section)elem).Bookmark);
            }

            foreach (Element child in ((Section)elem).Children)
            {
                if (child is Section)
                {
                    foreach (Element element in EnumerateOver(child))
                    {
                        yield return element;
                    }
                }
                else
                {
                    yield return child;
                }
            }

            if (!String.IsNullOrEmpty(((Section)elem).Bookmark))
            {
                yield return new Bookmark(String.Empty);
            }
        }
        else
        {
            yield return elem;
        }
    }

    private IEnumerable<Element> InstantiateTemplates([NotNull, ItemNotNull] params string[] templateNames)
    {
        foreach (string templateName in templateNames)
        {
            if (Templates.ContainsTemplate(templateName))
            {
                Element element = Templates.InstantiateTemplate(templateName, data, contents);

                foreach (Element child in EnumerateOver(element))
                {
                    if (child != null)
                    {
                        yield return child;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Renders the specified template names.
    /// </summary>
    /// <param name="templateNames">The template names.</param>
    public void Render([NotNull, ItemNotNull] params string[] templateNames)
    {
        // All templates are instantiated up front, so pagination can step back through the list
        // when elements are carried to the next page.
        List<Element> elements = new List<Element>(InstantiateTemplates(templateNames));

        int index = 0;

        while (index < elements.Count)
        {
            using (IDrawingContext ctx = BeginPage())
            {
                // The running height starts at the height the page template itself needs on an
                // empty page.
                currentPageHeight = page.CalculateMinimumSize(ctx, ctx.Bounds.Size).Height;

                do
                {
                    // The element is added first, so the page size calculations below include it.
                    contents.Children.Add(elements[index]);

                    // Calculate the amount of space required if we did not support page breaks.
                    int requiredHeightWithoutPageBreak = elements[index].CalculateMinimumSizeWithoutBreaks(ctx, ctx.Bounds.Size).Height;
                    int possibleHeightWithoutPageBreak = currentPageHeight + requiredHeightWithoutPageBreak;

                    // Calculate the size available on this page.
                    Size availableSize = page.CalculateActualSize(ctx, ctx.Bounds.Size);

                    // If it won't fit without a page break, check whether it fits with page breaks.
                    if (possibleHeightWithoutPageBreak > availableSize.Height)
                    {
                        // Calculate the amount of space required accounting for page breaks.
                        int requiredHeightWithPageBreak = elements[index].CalculateMinimumSize(ctx, ctx.Bounds.Size).Height;
                        int possibleHeightWithPageBreak = currentPageHeight + requiredHeightWithPageBreak;

                        // Break if it fits with page breaks.
                        if (possibleHeightWithPageBreak <= availableSize.Height)
                        {
                            break;
                        }
                    }

                    currentPageHeight += requiredHeightWithoutPageBreak;

                    if (currentPageHeight > availableSize.Height)
                    {
                        contents.Children.Remove(elements[index]);

                        // Trailing elements marked KeepWithNext are pulled off together with the
                        // overflowing element and the index is stepped back, so they move to the
                        // next page alongside it.
                        while ((contents.Children.Count > 0) && contents.Children[contents.Children.Count - 1].KeepWithNext)
                        {
                            contents.Children.RemoveAt(contents.Children.Count - 1);
                            index--;
                        }

                        // Nothing is left on the page, so the element could never fit, and looping
                        // again would never end.
                        if (contents.Children.Count == 0)
                        {
                            throw new ApplicationException("One element is larger than the entire page");
                        }

                        break;
                    }

                    index++;
                }
                while (index < elements.Count);

                EndPage(ctx);
            }
        }
    }

    private int pageNumber = 1;

    /// <summary>
    /// Called when the OnBeginPage event occurs.
    /// </summary>
    /// <returns></returns>
    private IDrawingContext BeginPage()
    {
        // The first page uses Page_First when that template exists. Even pages use Page_Right and
        // odd pages use Page_Left. Each falls back to Page, which must therefore always exist.
        bool isEvenPage = pageNumber % 2 == 0;

        if (pageNumber == 1 && Templates.ContainsTemplate("Page_First"))
        {
            page = Templates.InstantiateTemplate(@"Page_First", data);
        }
        else if (isEvenPage && Templates.ContainsTemplate("Page_Right"))
        {
            page = Templates.InstantiateTemplate(@"Page_Right", data);
        }
        else if (!isEvenPage && Templates.ContainsTemplate("Page_Left"))
        {
            page = Templates.InstantiateTemplate(@"Page_Left", data);
        }
        else
        {
            page = Templates.InstantiateTemplate(@"Page", data);
        }

        // Every page template must contain a container named Contents, which receives the
        // paginated elements.
        contents = (Container)page.FindElementByName(@"Contents");
        return OnBeginPage();
    }

    /// <summary>
    /// Called when the OnBeginPage event occurs, the result is sent to Draw().
    /// </summary>
    /// <returns></returns>
    protected abstract IDrawingContext OnBeginPage();

    private void EndPage(IDrawingContext ctx)
    {
        // The page is drawn only after its contents are settled. The page number advances before
        // OnEndPage runs.
        page.Draw(ctx);
        ctx.Dispose();
        pageNumber++;

        OnEndPage();
    }

    /// <summary>
    /// Called when the OnEndPage event occurs.
    /// </summary>
    protected virtual void OnEndPage()
    {
        PageCompleted?.Invoke(this, new PageCompletedEventArgs(contents, pageNumber));
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
