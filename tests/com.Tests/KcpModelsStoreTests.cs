/*
 * Tests the store commands, each built over a recording store controller and a canned web
 * connector that answers with fixed XML. A command's execute runs the whole request synchronously.
 * The tests then read the URLs the connector was asked for, the pages the controller showed and
 * the model it showed last. Each model is checked for its state and for the values parsed from the
 * canned response, including the cases of an error document and of browse nodes without books.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.Tests.KcpModels;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// Store commands: the request each sends, the response parsed into its model and the page it
	/// shows.
	/// </summary>
	public class KcpModelsStoreTests
	{
		/// <summary>
		/// The prefix every request URL must start with. The tests match only up to "clientID=",
		/// leaving the client identifier's value unchecked.
		/// </summary>
		private const string STORE = "http://store.example/gp/g7g/xml/list/V1/";

		/// <summary>
		/// Totals and items deliberately disagree: 12 items over 2 pages, but only 2 items in this
		/// response. The second item has no cover, no orderable flag and only a formatted price, so
		/// parsing must cope with missing fields.
		/// </summary>
		private const string SEARCH_RESPONSE =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
			"<Response><TotalItems>12</TotalItems><TotalPages>2</TotalPages><TotalItemsInThisRequest>2</TotalItemsInThisRequest>" +
			"<Items>" +
			"<Item><ASIN>B000000001</ASIN><ItemAttributes><CoverImage>http://covers.example/1.jpg</CoverImage><Title>War and Peace</Title>" +
			"<Authors>Leo Tolstoy</Authors><IsOrderable>1</IsOrderable><OurPrice><Amount>3</Amount><CurrencyCode>USD</CurrencyCode>" +
			"<FormattedString>$3.00</FormattedString></OurPrice></ItemAttributes></Item>" +
			"<Item><ASIN>B000000002</ASIN><ItemAttributes><Title>Anna Karenina</Title><Authors>Leo Tolstoy</Authors>" +
			"<OurPrice><FormattedString>$2.00</FormattedString></OurPrice></ItemAttributes></Item>" +
			"</Items></Response>";

		public KcpModelsStoreTests()
		{
			// Runs before each fact, since xUnit creates a new instance for every test.
			DeviceInformationProviderFactory.initialize(new TestDeviceInformation());
		}

		[Fact]
		public void SearchCommandLoadsTheResultsIntoTheSearchPageModel()
		{
			RecordingStoreController store = new RecordingStoreController();
			CannedWebConnector connector = new CannedWebConnector(SEARCH_RESPONSE);

			CSearchCommand command = new CSearchCommand(store, connector, "tolstoy");
			bool killed = false;
			// Registered before execute so the kill raised at the end of a successful run is seen.
			command.getKillEvent().register(new com.amazon.foundation.Internal.GenericCallback(() => killed = true));
			command.execute();

			// Assert.Single also checks that the command made exactly one request, for page 1 with
			// 10 items per page.
			Assert.StartsWith(STORE + "Search?query=tolstoy&pageSize=10&page=1&clientID=", Assert.Single(connector.urls));
			Assert.Equal(new[] { "Search" }, store.shownPages);
			CSearchModel model = (CSearchModel)store.shownModel;
			Assert.Equal(IAsyncModelState.LOADED, model.getState());
			Assert.False(command.hasError());
			Assert.True(killed);
			Assert.Equal((int)CSearchModel.ModelType.Search, model.getModelType());
			// The totals come from the response's own fields, not from counting items. So 12 and 2
			// pages are expected while only 2 items were received.
			Assert.Equal(12, model.getTotalItems());
			Assert.Equal(2, model.getTotalPages());
			Assert.Equal(2, model.getTotalReceived());
			Assert.Equal(2, model.getResultList().getCount());
			BookDetails first = (BookDetails)model.getResultList().get(0);
			BookDetails second = (BookDetails)model.getResultList().get(1);
			// The price is compared as the formatted string ("$3.00"), not as the amount and
			// currency.
			Assert.Equal(new[] { "B000000001", "War and Peace", "Leo Tolstoy", "$3.00", "http://covers.example/1.jpg" },
				new[] { first.getAsin(), first.getTitle(), first.getAuthor(), first.getPrice(), first.getCoverUrl() });
			Assert.Equal(new[] { "B000000002", "Anna Karenina", "$2.00" }, new[] { second.getAsin(), second.getTitle(), second.getPrice() });
		}

		[Fact]
		public void SearchCommandWithAnErrorDocumentLeavesTheModelInError()
		{
			RecordingStoreController store = new RecordingStoreController();
			CannedWebConnector connector = new CannedWebConnector(
				"<KindleWebServicesError><InvalidArgument><ErrorMessage>bad query</ErrorMessage></InvalidArgument></KindleWebServicesError>");
			CSearchCommand command = new CSearchCommand(store, connector, "tolstoy");
			bool idle = false;
			command.getIdleEvent().register(new com.amazon.foundation.Internal.GenericCallback(() => idle = true));

			command.execute();

			CSearchModel model = (CSearchModel)store.shownModel;
			Assert.Equal(IAsyncModelState.ERROR, model.getState());
			Assert.True(command.hasError());
			// A failed run raises the idle event.
			Assert.True(idle);
			// An error leaves the result list empty rather than partly filled.
			Assert.Equal(0, model.getResultList().getCount());
		}

		[Fact]
		public void GetBrowseNodesCommandFillsTheBrowseModelOfTheNode()
		{
			RecordingStoreController store = new RecordingStoreController();
			CannedWebConnector connector = new CannedWebConnector(
				"<Response><Children><ChildCount>3</ChildCount><Items>" +
				"<Item><Name>History</Name><NodeID>1001</NodeID><Count>40</Count></Item>" +
				"<Item><Name>Empty</Name><NodeID>1002</NodeID><Count>0</Count></Item>" +
				"<Item><Name>Poetry</Name><NodeID>1003</NodeID><Count>7</Count></Item>" +
				"</Items></Children><Ancestors><AncestorCount>1</AncestorCount><Items>" +
				"<Item><Name>Books</Name><NodeID>1</NodeID><Count>500</Count></Item>" +
				"</Items></Ancestors></Response>");

			// The node ID is passed as the string "1000" and the name "Fiction" is passed
			// alongside it. The name is not read from the response.
			new CGetBrowseNodesCommand(store, connector, "1000", "Fiction").execute();

			Assert.StartsWith(STORE + "GetBrowseNodes?nodeID=1000&clientID=", connector.urls[0]);
			Assert.Equal(new[] { "BrowseSubcategory" }, store.shownPages);
			CBrowseModel model = (CBrowseModel)store.shownModel;
			// The command fills the model that the factory keeps for node 1000, so a second lookup
			// returns that same object.
			Assert.Same(store.getModelFactory().getBrowseModel(1000L), model);
			Assert.Equal(IAsyncModelState.LOADED, model.getState());
			Assert.False(model.isRootBrowseNode());
			// The root node's name is the one given to the command.
			Assert.Equal("Fiction", model.getRootBrowseNode().getName());
			// The child count is taken as given (3), though only 2 children end up in the list
			// below.
			Assert.Equal(3, model.getChildCount());
			// Children without books are left out; ancestors are all kept.
			Assert.Equal(2, model.getResultList().getCount());
			BrowseNode history = (BrowseNode)model.getResultList().get(0);
			BrowseNode poetry = (BrowseNode)model.getResultList().get(1);
			// Object arrays compare boxed values, so node IDs must be longs (1001L) and counts
			// ints for Equal to match.
			Assert.Equal(new object[] { "History", 1001L, 40, "Poetry", 1003L, 7 },
				new object[] { history.getName(), history.getNodeId(), history.getCount(), poetry.getName(), poetry.getNodeId(), poetry.getCount() });
			Assert.Equal(1, model.getAncestorCount());
			Assert.Equal("Books", ((BrowseNode)model.getAncestorList().get(0)).getName());
		}

		[Fact]
		public void BrowseNodeCommandListsTheBooksOfTheNode()
		{
			RecordingStoreController store = new RecordingStoreController();
			CannedWebConnector connector = new CannedWebConnector(SEARCH_RESPONSE);

			// The boolean is the only difference between the two calls: true for a node opened
			// from the top of the store, false for a subcategory.
			new CBrowseNodeCommand(store, connector, "Fiction", 1000L, true).execute();
			CSearchModel topNode = (CSearchModel)store.shownModel;
			new CBrowseNodeCommand(store, connector, "Poetry", 1003L, false).execute();
			CSearchModel subNode = (CSearchModel)store.shownModel;

			Assert.StartsWith(STORE + "SearchByBrowseNode?nodeID=1000&pageSize=10&page=1&clientID=", connector.urls[0]);
			Assert.StartsWith(STORE + "SearchByBrowseNode?nodeID=1003&pageSize=10&page=1&clientID=", connector.urls[1]);
			Assert.Equal(new[] { "BrowseNode", "BrowseNode" }, store.shownPages);
			// A node opened from the top of the store still has subcategories to browse.
			Assert.Equal(ISearchModelConstants.enumBrowseANode, topNode.getModelType());
			Assert.Equal(ISearchModelConstants.enumBrowseSubcategory, subNode.getModelType());
			// The view title is the node's name, and the search term is its ID as a string.
			Assert.Equal(new[] { "Fiction", "1000" }, new[] { topNode.getViewTitle(), topNode.getSearchTerm() });
			Assert.Equal(IAsyncModelState.LOADED, topNode.getState());
			Assert.Equal(2, topNode.getResultList().getCount());
		}
	}
}
