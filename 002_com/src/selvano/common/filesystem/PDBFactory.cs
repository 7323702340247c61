/*
 * Manages books stored as PDB containers keyed by string identifiers. createBookIdentifier turns a
 * name into an identifier, getReadPDB and getWritePDB open one for reading or for writing with a
 * header, deletePDB and canRemoveFromCache answer with bools, and listEBooks returns a string
 * list. It also gives a book's settings string, a last-modified time and the cache's own
 * identifier.
 */
using System;
using System.Collections.Generic;

namespace com.selvano.common.filesystem
{
	public interface PDBFactory
	{
		bool canRemoveFromCache(String identifier);

		String createBookIdentifier(String pName);

		bool deletePDB(String identifier);

		String getBookSettings(String bookIdentifier);

		String getCacheIdentifier();

		long getLastModifiedDate(String identifier);

		ReadPDB getReadPDB(String identifier);

		WritePDB getWritePDB(String identifier, sbyte[] header);

		List<String> listEBooks();
	}
}
