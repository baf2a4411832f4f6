namespace Galvoza.Core.Utilities
{
    using System;
    using System.Collections;
    using Galvoza.Core.Logging;

    // <summary>
    // Represents a resource hierarchy path.
    // </summary>
    public sealed class ResPath
    {
        public const string SEP = "/";
        public const string ROOT = "/";

        private readonly string m_path;
        private int[] m_sepIndex;

        // <summary>
        // Get the root token for a specific path
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static string RootToken( string path )
        {
            // A null path throws here; "/" alone has no second separator after the root, so it
            // yields null rather than an empty token.
            if ( path.StartsWith( ROOT ) )
            {
                int index = path.IndexOf( SEP, ROOT.Length );
                // Requiring index > ROOT.Length rejects "//x", where the first token would be
                // empty.
                if ( index > ROOT.Length )
                {
                    return path.Substring( ROOT.Length, index - ROOT.Length );
                }
            }

            return null;
        }

        // <summary>
        // Get the leaf token for a specific path.
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static string LeafToken( string path )
        {
            // A node path such as "/a/b/" has no leaf and gives null; a path with no separator
            // returns the whole string, since LastIndexOf gives -1 and adding SEP.Length lands on
            // 0.
            if ( !path.EndsWith( SEP ) )
            {
                return path.Substring( path.LastIndexOf( SEP ) + SEP.Length );
            }

            return null;
        }

        // <summary>
        // Get the last token before a leaf in a path.
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static string LastNode( string path )
        {
            // Only node paths have a last node; "/a/b/" gives "b", and a leaf path gives null.
            if ( path.EndsWith( SEP ) )
            {
                // remove SEP at the end
                path = path.Remove( path.Length - SEP.Length, SEP.Length );

                return path.Substring( path.LastIndexOf( SEP ) + SEP.Length );
            }
            else
            {
                return null;
            }
        }

        // <summary>
        // Check whether a path string is a root path or not.
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static bool IsRootPath( string path )
        {
            return path.StartsWith( ROOT );
        }

        // <summary>
        // Check whether a path string is a relative path or not.
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static bool IsRelativePath( string path )
        {
            return !IsRootPath( path );
        }

        // <summary>
        // Check whether a path string starts with a certain token or not.
        // </summary>
        // <param name="path"></param>
        // <param name="token"></param>
        // <returns></returns>
        public static bool PathStartsWith( string path, string token )
        {
            // Only the prefix is tested, so token "ab" matches "/abc/" as well as "/ab/".
            return path.StartsWith( ROOT + token );
        }

        // <summary>
        // Check whether a path string is a node path or not.
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static bool IsNodePath( string path )
        {
            return path.EndsWith( SEP );
        }

        // <summary>
        // Check whether a path string is a leaf path or not.
        // </summary>
        // <param name="path"></param>
        // <returns></returns>
        public static bool IsLeafPath( string path )
        {
            return !IsNodePath( path );
        }

        // <summary>
        // Initializes a new instance of Path class using the
        // specified path.
        // </summary>
        // <param name="path">A string containing the path.</param>
        // <exception cref="System.ArgumentException">if the path
        // string cannot be parsed.</exception>
        public ResPath( string path )
        {
            // An empty string throws here, so any caller that builds a ResPath from "" gets an
            // ArgumentException.
            if ( ( path == null ) || ( path == string.Empty ) )
            {
                LOG.ERROR( "Cannot create path without valid string" );
                throw new ArgumentException( "Cannot create path without valid string" );
            }

            m_path = path;

            int index = 0;
            // int.MinValue makes the first difference huge, so a separator at index 0 is never
            // mistaken for an empty node.
            int sep = int.MinValue;

            ArrayList al = new ArrayList();

            // A relative path's first hop has no separator before it, so the start of the string
            // is recorded in its place.
            if ( IsRelative )
            {
                al.Add( 0 );
            }

            // loop until no more seperators are found
            while ( true )
            {
                index = m_path.IndexOf( SEP, index );

                // exit if no more seperators
                if ( index < 0 )
                {
                    break;
                }

                // The index is recorded before the empty-node check, but the throw discards the
                // list, so no half-built instance escapes.
                al.Add( index );

                // Two adjacent separators, as in "x//z", differ by 1 and are rejected; a leading
                // "/" or a single trailing "/" is allowed.
                if ( ( index - sep ) == 1 )
                {
                    throw new ArgumentException( "Cannot have an empty node, i.e. 'x/y//z'" );
                }

                // Post-increment keeps sep at this separator while the next search starts one
                // character past it.
                sep = index++;
            }

            m_sepIndex = (int[])al.ToArray( typeof( int ) );
        }

        // <summary>
        // Gets the leaf of the path if it has one.
        // </summary>
        // <exception cref="System.InvalidOperationException">if path is not a leaf
        // path or if it does not have a leaf.</exception>
        public string Leaf
        {
            get
            {
                if ( IsLeaf == false )
                {
                    throw new InvalidOperationException( "Cannot get the leaf of a non leaf path" );
                }

                // Tokens are indexed from 0, so the last hop is HopCount - 1.
                return this[ HopCount - 1 ];
            }
        }

        // <summary>
        // Gets the tail of the path if it has one.
        // </summary>
        // <exception cref="System.InvalidOperationException">if path is not a node
        // path.</exception>
        public string Node
        {
            get
            {
                if ( IsNode == false )
                {
                    throw new InvalidOperationException( "Cannot get the node of a non-node path" );
                }

                return this[ HopCount - 1 ];
            }
        }

        // <summary>
        // Gets a bool represneting whether this path is a node
        // path or not.
        // </summary>
        public bool IsNode
        {
            get
            {
                return m_path.EndsWith( SEP );
            }
        }

        // <summary>
        // Gets a bool representing whether this path is a leaf
        // path or not.
        // </summary>
        public bool IsLeaf
        {
            get
            {
                return !IsNode;
            }
        }

        // <summary>
        // Gets a bool representing whether this path is an absolute
        // path or not.
        // </summary>
        public bool IsAbsolute
        {
            get
            {
                return m_path.StartsWith( SEP );
            }
        }

        // <summary>
        // Gets a bool representing whether this path is a relative
        // path or not.
        // </summary>
        public bool IsRelative
        {
            get
            {
                return !IsAbsolute;
            }
        }

        // <summary>
        // Gets the number of hops in the path. Hops is the name given to
        // a transversal of a path in which each seperator represents the
        // end of a hop.
        // </summary>
        public int HopCount
        {
            get
            {
                // Example: "/a/b" has 2 separators and 2 hops; "/a/b/" has 3 separators, minus the
                // trailing one, so 2; "a/b" has 1 separator plus the start recorded for the first hop, so 2.
                return m_sepIndex.Length - ( IsNode ? 1 : 0 );
            }
        }

        // <summary>
        // Split the path in two at a hop of the path.
        // <see cref="ResPath.HopCount"></see>
        // </summary>
        // <param name="before">a valid hop of the path.</param>
        // <returns>A string array representing the split path.</returns>
        public string[] Split( int before )
        {
            // The first part covers hops [0, before) and the second runs from hop before to the
            // end of the path.
            return new string[] { SubPath( 0, before ), SubPath( before ) };
        }


        public string SubPath( int start )
        {
            return SubPath( start, HopCount );
        }

        // <summary>
        // Get a subpath of the path. Start and end hops of the path
        // to retrieve.
        // <see cref="ResPath.HopCount"></see>
        // </summary>
        // <param name="start">a valid hop of the path.</param>
        // <param name="end">a valid hop of the path.</param>
        // <returns>A string representing the subpath.</returns>
        public string SubPath( int start, int end )
        {
            // For a leaf path there is no separator after the last hop, so the final hop runs to
            // the end of the string.
            if ( IsLeaf && ( end == HopCount ) )
            {
                return m_path.Substring( m_sepIndex[ start ] );
            }

            // Start and end index separators directly, so results begin with the separator: on
            // "/a/b/", SubPath(0,1) is "/a". On a relative path, hop 0 starts at the start of the
            // string, so on "a/b/" SubPath(0,1) is "a".
            return m_path.Substring( m_sepIndex[ start ], ( m_sepIndex[ end ] - m_sepIndex[ start ] ) );
        }

        // <summary>
        // Remove path with a specific number of hops.
        // </summary>
        // <param name="hops">Number of hops to remove. Just returns a copy if path if count is 0.</param>
        // <returns>A new path instance representing the shortened path.</returns>
        // <exception cref="System.ArgumentException">Hops exceeds path.</exception>
        public ResPath Remove( int hops )
        {
            // Asking for more hops than exist builds a ResPath from "", and that constructor
            // throws ArgumentException.
            if ( HopCount < hops )
            {
                return new ResPath( "" );
            }

            if ( IsRelative )
            {
                // A relative path's first hop has no leading separator, so one fewer separator
                // needs to be skipped.
                hops--;
            }

            // start from the beginning
            int start = 0;

            // find the index of the starting seperator (from the second hop)
            for ( int i = 0; i < hops; i++ )
            {
                start = m_path.IndexOf( SEP, start ) + SEP.Length;
            }

            if ( IsRelative == false )
            {
                // An absolute result keeps its leading separator: removing 1 hop from "/a/b"
                // yields "/b".
                start -= SEP.Length;
            }

            return new ResPath( m_path.Substring( start ) );
        }

        // <summary>
        // Append another path to the current path.
        // </summary>
        // <param name="path">Path string to append.</param>
        // <returns>A new path instance representing the appended path.</returns>
        public ResPath Append( string path )
        {
            // Plain concatenation, so the caller supplies any separator between the parts; a
            // doubled "/" makes the constructor throw.
            return new ResPath( m_path + path );
        }

        // <summary>
        // Prepend another path to the current path.
        // </summary>
        // <param name="path">Path string to append.</param>
        // <returns>A new path instance representing the prepended path.</returns>
        public ResPath Prepend( string path )
        {
            return new ResPath( path + m_path );
        }


        // <summary>
        // Gets the tokens that make up this path.
        // </summary>
        public string this[ int index ]
        {
            get
            {
                // The single-hop substring may carry a separator at either end, which is stripped
                // below.
                string token = SubPath( index, index + 1 );

                if ( token.StartsWith( SEP ) )
                {
                    token = token.Remove( 0, SEP.Length );
                }

                if ( token.EndsWith( SEP ) )
                {
                    token = token.Remove( token.Length - SEP.Length, SEP.Length );
                }

                return token;
            }
        }

        public string GetIndexOrNull( int index )
        {
            // Negative indexes are not caught here and fall through to the indexer.
            if ( index >= HopCount )
            {
                return null;
            }

            return this[ index ];
        }

        // <summary>
        // Converts the path to a string.
        // </summary>
        // <returns>A string representing the current path.</returns>
        public override string ToString()
        {
            return m_path;
        }

        /// <summary>
        /// The hash uses the raw string, so "/a/b" and "a/b" hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return m_path.GetHashCode();
        }

    }
}
