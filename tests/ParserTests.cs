/*
 * Checks that NewsParser.GetNewsParser picks a parser class from the document's root element and
 * version, and that each parser maps its format's fields onto FeedItem. Each test loads an inline
 * document, asks for the parser, then reads the title and items from that same document. Fallbacks
 * are covered too: a missing author takes the channel title, a missing guid yields a UUID built
 * from link and title, and unsupported roots or versions are refused.
 */
using System;
using System.Collections;
using System.Xml;
using Rss;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ParserTests
{
    private static XmlDocument Load(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc;
    }

    [Fact]
    public void Rss20GivesItemsWithEnclosure()
    {
        XmlDocument doc = Load(TestData.Rss20.Replace("{0}", "http://media.example/"));
        NewsParser parser = NewsParser.GetNewsParser(doc);
        ArrayList items = parser.GetNewsItems(doc);

        // RSS 2.0 is handled by the same parser class as 0.91.
        Assert.IsType<Rss091Parser>(parser);
        Assert.Equal("News: A/B", parser.GetTitle(doc));
        Assert.Equal(2, items.Count);
        FeedItem first = (FeedItem)items[0];
        Assert.Equal("Ann", first.Author);
        Assert.Equal("One <b>bold</b>", first.Description);
        // The GMT pubDate is read as 21:12:01 on that day with no offset applied.
        Assert.Equal(new DateTime(2002, 6, 10, 21, 12, 1), first.PublicationDate);
        Enclosure enclosure = (Enclosure)first.ExtraProperties["enclosure"];
        Assert.Equal("http://media.example/a.mp3", enclosure.Url);
        Assert.Equal("audio/mpeg", enclosure.Type);
        Assert.Equal(5, enclosure.Length);
        Assert.Equal("(audio/mpeg, 5 bytes)", enclosure.ToString());
        // No author element: the channel title stands in.
        Assert.Equal("News: A/B", ((FeedItem)items[1]).Author);
        // Without a guid the UUID is the link, a '#', then the raw title, newline included.
        Assert.Equal("http://news.example/2#Second\nline", ((FeedItem)items[1]).GetUUID());
    }

    [Fact]
    public void RdfGivesItems()
    {
        XmlDocument doc = Load(
            "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
            "<channel><title>RDF News</title></channel>" +
            "<item><title>R1</title><link>http://rdf.example/1</link><description>D1</description><dc:creator>Bob</dc:creator></item>" +
            "<item><title>R2</title><link>http://rdf.example/2</link><dc:language>no-such-culture</dc:language></item></rdf:RDF>");
        NewsParser parser = NewsParser.GetNewsParser(doc);
        ArrayList items = parser.GetNewsItems(doc);

        Assert.IsType<RdfParser>(parser);
        Assert.Equal("RDF News", parser.GetTitle(doc));
        Assert.Equal(2, items.Count);
        Assert.Equal("Bob", ((FeedItem)items[0]).Author);
        Assert.Equal("D1", ((FeedItem)items[0]).Description);
        // The second item has an unknown culture in dc:language; parsing still succeeds and, with
        // no dc:creator, the author falls back to the channel title.
        Assert.Equal("RDF News", ((FeedItem)items[1]).Author);
    }

    [Fact]
    public void Atom03GivesItems()
    {
        XmlDocument doc = Load(
            "<feed version=\"0.3\" xmlns=\"http://purl.org/atom/ns#\" xml:lang=\"en-us\"><title>Atom News</title>" +
            "<entry><title>A1</title><id>tag:a1</id><link href=\"http://atom.example/no-rel\"/><link rel=\"alternate\" type=\"text/html\" href=\"http://atom.example/1\"/>" +
            "<author><name>Cy</name></author><issued>2003-12-13T09:17:19-05:00</issued><content mode=\"escaped\">&lt;p&gt;Hi&lt;/p&gt;</content></entry>" +
            "<entry><title>A2</title><link rel=\"alternate\" href=\"http://atom.example/2\"/><summary>S2</summary></entry>" +
            "<entry><title>A3</title><content mode=\"base64\">PHA+SGk8L3A+</content></entry></feed>");
        NewsParser parser = NewsParser.GetNewsParser(doc);
        ArrayList items = parser.GetNewsItems(doc);

        Assert.IsType<Atom03Parser>(parser);
        Assert.Equal("Atom News", parser.GetTitle(doc));
        FeedItem first = (FeedItem)items[0];
        // The link without a rel attribute is passed over in favour of the rel="alternate" link.
        Assert.Equal("http://atom.example/1", first.Link);
        Assert.Equal("tag:a1", first.GetUUID());
        Assert.Equal("<p>Hi</p>", first.Description);
        Assert.Equal("Cy", first.Author);
        // The issued time 09:17:19 at -05:00 becomes 14:17:19 UTC, and the Kind is Utc rather than
        // Local.
        Assert.Equal(new DateTime(2003, 12, 13, 14, 17, 19), first.PublicationDate);
        Assert.Equal(DateTimeKind.Utc, first.PublicationDate.Kind);
        Assert.Equal("S2", ((FeedItem)items[1]).Description);
        Assert.Equal("Atom News", ((FeedItem)items[1]).Author);
        // The third entry's content uses base64 mode and must give the same description as the
        // escaped content of the first.
        Assert.Equal("<p>Hi</p>", ((FeedItem)items[2]).Description);
    }

    [Theory]
    [InlineData("<rss version=\"3.0\"/>")]
    [InlineData("<feed version=\"1.0\"/>")]
    [InlineData("<html/>")]
    public void UnsupportedFeedsAreRefused(string xml)
    {
        // Assert.Throws demands exactly System.Exception, not a subclass, for RSS 3.0, an Atom 1.0
        // feed and a non-feed root alike.
        Assert.Throws<Exception>(() => NewsParser.GetNewsParser(Load(xml)));
    }
}
