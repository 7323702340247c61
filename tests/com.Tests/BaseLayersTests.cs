/*
 * Tests the stream, concurrency, parsing and small utility classes the rest of the program builds
 * on, each test taking one class through a round trip or a fixed input and checking the exact
 * result. DataOutputStream output is fed straight back into DataInputStream. The executor tests
 * log which thread ran each task. The describer tests build a tree of SAXDescriberNode mappings,
 * push XML through SAXParser, and compare the list of callbacks that fired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
using com.amazon.winphone.util;
using com.selvano.common.net;
using com.selvano.common.util;
using edu.pelsaro.mathcs.backport.java.util.concurrent;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The base layers the jobs stand on: big-endian data streams, the concurrency backport, the
	/// XML describer of the web-service clients, the cancelers of the book worker, and the small
	/// readers of images, XML and URLs.
	/// </summary>
	public class BaseLayersTests
	{
		[Fact]
		public void dataOutputStreamWritesWhatDataInputStreamReads()
		{
			MemoryStream buffer = new MemoryStream();
			using (DataOutputStream output = new DataOutputStream(buffer))
			{
				// Values are big-endian: -2 as an int is FF FF FF FE, and the long follows as
				// bytes 1 to 8, which the array check below pins.
				output.writeInt(-2);
				output.writeLong(0x0102030405060708L);
				output.writeShort(-3);
				output.writeBoolean(true);
				// Only the low eight bits of 0x1FF are written, so read() gives back 0xFF.
				output.writeByte(0x1FF);
				output.writeUTF("Zoë €");
				// writeChar and writeChars put two bytes per character, so each character is read
				// back as a short and cast to char.
				output.writeChar('é');
				output.writeChars("ab");
				// Offset 1 and count 2 write only 8 and 7; together with the -1 from writeBytes,
				// these are the three bytes readFully takes at the end.
				output.write(new sbyte[] { 9, 8, 7 }, 1, 2);
				output.writeBytes(new sbyte[] { -1 });
			}
			// MemoryStream.ToArray still works after the using block has disposed the output
			// stream.
			byte[] bytes = buffer.ToArray();
			Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE, 1, 2, 3, 4, 5, 6, 7, 8 }, new ArraySegment<byte>(bytes, 0, 12));

			DataInputStream input = new DataInputStream(new MemoryStream(bytes));
			Assert.Equal(-2, input.readInt());
			Assert.Equal(0x0102030405060708L, input.readLong());
			Assert.Equal(-3, input.readShort());
			Assert.True(input.readBoolean());
			Assert.Equal(0xFF, input.read());
			Assert.Equal("Zoë €", input.readUTF());
			Assert.Equal('é', (char)input.readShort());
			Assert.Equal('a', (char)input.readShort());
			Assert.Equal('b', (char)input.readShort());
			sbyte[] rest = new sbyte[3];
			input.readFully(rest);
			Assert.Equal(new sbyte[] { 8, 7, -1 }, rest);
			Assert.True(input.EndOfStream);
		}

		[Fact]
		public void readUTFReadsBackAStringLongerThan32767Bytes()
		{
			// 40000 ASCII characters encode to 40000 bytes, beyond 32767, so the two-byte length
			// written before them reads back right only if it is treated as unsigned.
			string note = new string('n', 40000);
			MemoryStream buffer = new MemoryStream();
			using (DataOutputStream output = new DataOutputStream(buffer))
			{
				output.writeUTF(note);
			}
			Assert.Equal(note, new DataInputStream(new MemoryStream(buffer.ToArray())).readUTF());
		}

		private class Step : com.amazon.winphone.util.Runnable
		{
			private readonly List<string> log;
			private readonly string name;

			internal Step(List<string> log, string name)
			{
				this.log = log;
				this.name = name;
			}

			public void run()
			{
				// The executor's worker thread writes here, so access to the shared list is
				// locked.
				lock (log)
					log.Add(name + "@" + Thread.CurrentThread.ManagedThreadId);
			}
		}

		private class Answer : Callable
		{
			private readonly Func<object> body;

			internal Answer(Func<object> body)
			{
				this.body = body;
			}

			public object call()
			{
				return body();
			}
		}

		[Fact]
		public void singleThreadExecutorRunsTasksInOrderOnOneWorkerThread()
		{
			ExecutorService executor = Executors.newSingleThreadExecutor();
			List<string> log = new List<string>();
			for (int i = 0; i < 5; i++)
				executor.execute(new Step(log, "t" + i));
			Future answer = executor.submit(new Answer(() => 42));
			Assert.Equal(42, answer.get(5000, TimeUnit.MILLISECONDS));

			executor.shutdown();
			Assert.True(executor.awaitTermination(5000, TimeUnit.MILLISECONDS));
			Assert.True(executor.isTerminated());
			// After shutdown, the executor refuses new work with RejectedExecutionException
			// instead of running it.
			Assert.Throws<RejectedExecutionException>(() => executor.execute(new Step(log, "late")));

			Assert.Equal(5, log.Count);
			// Every entry must carry the same thread id, which must not be the test thread's, and
			// the entries must appear in the order they were submitted.
			string worker = log[0].Split('@')[1];
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId.ToString(), worker);
			for (int i = 0; i < 5; i++)
				Assert.Equal("t" + i + "@" + worker, log[i]);
		}

		[Fact]
		public void futureTaskReportsCancellationFailureAndTimeout()
		{
			FutureTask cancelled = new FutureTask(new Answer(() => "never"));
			// The task is cancelled before it runs, so run does nothing and get throws
			// CancellationException.
			Assert.True(cancelled.cancel(false));
			cancelled.run();
			Assert.True(cancelled.isCancelled());
			Assert.Throws<CancellationException>(() => cancelled.get());

			FutureTask failing = new FutureTask(new Answer(() => { throw new InvalidOperationException("boom"); }));
			failing.run();
			Assert.True(failing.isDone());
			// The thrown exception comes back as the InnerException of ExecutionException, and a
			// task that has finished can no longer be cancelled.
			ExecutionException failure = Assert.Throws<ExecutionException>(() => failing.get());
			Assert.Equal("boom", failure.InnerException.Message);
			Assert.False(failing.cancel(true));

			FutureTask pending = new FutureTask(new Answer(() => null));
			// This task is never run, so a timed get gives up after 20 milliseconds; the full name
			// keeps it apart from System.TimeoutException.
			Assert.Throws<edu.pelsaro.mathcs.backport.java.util.concurrent.TimeoutException>(() => pending.get(20, TimeUnit.MILLISECONDS));

			// With capacity 1, the second offer waits 10 milliseconds and fails, and a poll on the
			// emptied queue returns null after its timeout.
			LinkedBlockingQueue queue = new LinkedBlockingQueue(1);
			Assert.True(queue.offer("a"));
			Assert.False(queue.offer("b", 10, TimeUnit.MILLISECONDS));
			Assert.Equal("a", queue.poll(10, TimeUnit.MILLISECONDS));
			Assert.Null(queue.poll(10, TimeUnit.MILLISECONDS));
		}

		private class Collect : IStringValueMapping
		{
			private readonly List<string> into;
			private readonly string label;

			internal Collect(List<string> into, string label)
			{
				this.into = into;
				this.label = label;
			}

			public void setValue(string value)
			{
				// Each mapped value lands in the shared list as label=value, so one list records
				// every callback in the order it fired.
				into.Add(label + "=" + value);
			}
		}

		private static bool parseWith(SAXDescriberHandler handler, string xml)
		{
			SAXParser parser = new SAXParser(handler);
			parser.initialize();
			parser.write(xml.ToCharArray());
			// All characters are written in one go, and the result of close is what the tests
			// assert as success.
			return parser.close();
		}

		[Fact]
		public void describerMapsParsedXmlIntoTheClientsCallbacks()
		{
			List<string> seen = new List<string>();
			SAXDescriberHandler handler = new SAXDescriberHandler();
			SAXDescriberNode response = handler.getRootNode().getNewChild();
			Assert.True(response.setName("Response"));
			SAXDescriberNode error = response.getNewChild();
			// setTagNameMapping reports the element's own name, so the empty InvalidAsin element
			// yields state=InvalidAsin.
			Assert.True(error.setName("InvalidAsin") && error.setTagNameMapping(new Collect(seen, "state")));
			SAXDescriberNode items = response.getNewChild();
			Assert.True(items.setName("Items") && items.setTagCallback(TagCallbackType.TCT_END, new GenericCallback(() => seen.Add("loaded"))));
			SAXDescriberNode item = items.getNewChild();
			Assert.True(item.setName("Item"));
			// The callback kind is given here as 0, as a SAXDescriberHandlerLifetimeEnum constant
			// and as a cast SAXDescriberNode.TagCallbackType. The expected list shows that kind 0
			// fires at the start tag, NODE_HANDLING_COMPLETE fires at the end, and the attributes
			// callback fires after the id mapping.
			Assert.True(item.setTagCallback(0, new GenericCallback(() => seen.Add("item start"))));
			Assert.True(item.setTagCallback(SAXDescriberHandlerLifetimeEnum.NODE_HANDLING_COMPLETE, new GenericCallback(() => seen.Add("item end"))));
			Assert.True(item.addAttributeMapping("id", new Collect(seen, "id")));
			Assert.True(item.setTagCallback((int)SAXDescriberNode.TagCallbackType.ATTRIBUTES_PROCESSED_CALLBACK, new GenericCallback(() => seen.Add("attributes done"))));
			SAXDescriberNode title = item.getNewChild();
			Assert.True(title.setName("Title") && title.setContentMapping(new Collect(seen, "title")));
			// Kind 3 is refused with false.
			Assert.False(title.setTagCallback(3, new GenericCallback(() => { })));

			// The XML holds cases the mappings must pass over: an unmapped attribute, an Unknown
			// element whose nested Title must not reach the title mapping, and an empty Title that
			// produces no title entry.
			string xml = "<?xml version=\"1.0\"?>\n<Response><InvalidAsin/><Items>"
				+ "<Item id=\"B1\" other=\"x\"><Title>Tom &amp; Jerry</Title><Unknown><Title>skipped</Title></Unknown></Item>"
				+ "<Item id=\"B2\"><Title></Title></Item></Items></Response>";
			Assert.True(parseWith(handler, xml));

			// Items closes last, so loaded comes after both items, and &amp; arrives decoded in
			// the title.
			Assert.Equal(new[] {
				"state=InvalidAsin",
				"item start", "id=B1", "attributes done", "title=Tom & Jerry", "item end",
				"item start", "id=B2", "attributes done", "item end",
				"loaded" }, seen);
			Assert.Same(item, handler.getRootNode().getChild("Response").getChild("Items").getChild("Item"));
			Assert.Same(items, item.getParent());
		}

		[Fact]
		public void responseSplitInsideACharacterIsDecodedWhole()
		{
			List<string> seen = new List<string>();
			SAXDescriberHandler handler = new SAXDescriberHandler();
			SAXDescriberNode title = handler.getRootNode().getNewChild();
			Assert.True(title.setName("Title") && title.setContentMapping(new Collect(seen, "title")));
			CharOutputStreamWriter writer = new CharOutputStreamWriter(new SAXParser(handler), "UTF-8");
			// The lead byte of the two-byte UTF-8 sequence for ë is -61 as an sbyte. <Title>Zo
			// takes 9 bytes, so the lead byte sits at index 9 and split is 10, which ends the
			// first write inside the character.
			sbyte[] bytes = (sbyte[])(Array)Encoding.UTF8.GetBytes("<Title>Zoë</Title>");
			int split = Array.IndexOf(bytes, (sbyte)-61) + 1;
			Assert.True(writer.initialize());
			// Each write returns the number of bytes it took, and the title must still come out as
			// one whole decoded string.
			Assert.Equal(split, writer.write(bytes, 0, split));
			Assert.Equal(bytes.Length - split, writer.write(bytes, split, bytes.Length - split));
			Assert.True(writer.close());
			Assert.Equal(new[] { "title=Zoë" }, seen);
		}

		[Fact]
		public void describerFailsOnMismatchedEndOrTextOutsideTheTopElement()
		{
			SAXDescriberHandler handler = new SAXDescriberHandler();
			Assert.True(handler.startDocument());
			Assert.True(handler.startElement("a", new SAXAttributes(new List<string> { "a" })));
			// An end tag that does not match the open element fails.
			Assert.False(handler.endElement("b"));

			handler = new SAXDescriberHandler();
			handler.startDocument();
			// Text outside the top element fails unless it is whitespace.
			Assert.False(handler.characters("stray"));
			Assert.True(handler.characters(" \n"));
			Assert.True(handler.startElement("a", new SAXAttributes(new List<string> { "a" })));
			// An element still open when the document ends fails.
			Assert.False(handler.endDocument(false));
		}

		[Fact]
		public void countingCancelerLetsOnlyTheNewestQueuedOperationRun()
		{
			CountingCanceler previous = new CountingCanceler();
			// previous is chained in, and the asserts below show that it sees the same requests
			// and resets as nav.
			ChainingCanceler nav = new ChainingCanceler(new CountingCanceler(), previous);

			// Two operations are queued; each requests a cancel as it is enqueued.
			nav.requestCancel();
			nav.requestCancel();
			// The first is dequeued: it resets once, and a newer request is still pending.
			nav.reset();
			Assert.True(nav.cancelRequested());
			Assert.True(previous.cancelRequested());
			// The second is dequeued: nothing newer, so it runs.
			nav.reset();
			Assert.False(nav.cancelRequested());
			Assert.False(previous.cancelRequested());
			// A reset with no request pending leaves no debt behind: a single request after it is
			// seen at once.
			nav.reset();
			nav.requestCancel();
			Assert.True(nav.cancelRequested());
		}

		[Fact]
		public void imageSizeIsReadFromTheEncodedHeader()
		{
			Dimension size;
			sbyte[] png = (sbyte[])(object)new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 1, 0x2C, 0, 0, 0, 0x64, 8, 2 };
			// Each header carries its own size fields, and the asserts pin the expected width and
			// height for each format.
			ImageTools.getImageInfo(png, out size);
			Assert.Equal(300, size.width);
			Assert.Equal(100, size.height);

			sbyte[] jpeg = (sbyte[])(object)new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 0x4A, 0x46, 0xFF, 0xC0, 0, 11, 8, 0, 0x50, 0, 0x3C, 3, 1, 0x22, 0 };
			ImageTools.getImageInfo(jpeg, out size);
			Assert.Equal(60, size.width);
			Assert.Equal(80, size.height);

			sbyte[] gif = (sbyte[])(object)Encoding.ASCII.GetBytes("GIF89a\u0010\u0000\u0020\u0000....");
			ImageTools.getImageInfo(gif, out size);
			Assert.Equal(16, size.width);
			Assert.Equal(32, size.height);

			// Twenty zero bytes match no format, and both sizes are expected to be zero.
			ImageTools.getImageInfo(new sbyte[20], out size);
			Assert.Equal(0, size.width + size.height);
		}

		[Fact]
		public void lastPageReadCacheXmlIsScannedTagByTag()
		{
			byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><lpr><position>1234</position><message>Lu &amp; vu é</message></lpr>");
			MemoryStream stream = new MemoryStream(xml);
			XmlQuickReader reader = new XmlQuickReader(new StringStream(stream));
			Assert.True(reader.jumpTo("position"));
			Assert.Equal("1234", reader.value());
			Assert.True(reader.jumpTo("message"));
			// value decodes &amp; and the UTF-8 é.
			Assert.Equal("Lu & vu é", reader.value());
			// jumpTo scans forward only, so once the reader is past position, asking for it again
			// returns false.
			Assert.False(reader.jumpTo("position"));
			// Reaching the end does not close the underlying stream.
			Assert.True(stream.CanRead);
		}

		[Fact]
		public void truncatedLastPageReadCacheXmlEndsTheScan()
		{
			foreach (string xml in new[] { "<lpr><position>12</position", "<lpr><position>12</position></lpr" })
			{
				XmlQuickReader reader = new XmlQuickReader(new StringStream(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
				Assert.True(reader.jumpTo("position"));
				Assert.Equal("12", reader.value());
				// The scan runs on a task with a five-second wait, so a reader stuck on the
				// cut-off tag fails the test instead of hanging it.
				System.Threading.Tasks.Task<bool> scan = System.Threading.Tasks.Task.Run(() => reader.jumpTo("message"));
				Assert.True(scan.Wait(5000));
				Assert.False(scan.Result);
			}
		}

		[Fact]
		public void urlEncodingKeepsOnlyTheSafeCharacters()
		{
			// A space becomes +, & becomes %26, the characters -_.* are kept, and é is encoded as
			// its two UTF-8 bytes.
			Assert.Equal("a+b%26c-_.*%C3%A9", URLEncoder.encode("a b&c-_.*é"));
		}
	}
}
