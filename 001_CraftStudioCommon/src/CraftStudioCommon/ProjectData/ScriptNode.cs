/*
 * Holds one block of the visual script editor and turns it into binary save data and into Lua
 * source text. Each node keeps its identifier, its editor position, links to the nodes above,
 * below and nested inside it, and a ScriptNodeData payload that serializes itself. A link set to
 * uint.MaxValue, or a hole index set to byte.MaxValue, means "no link". Serialize and Deserialize
 * walk the same fixed field order, so they must change together. SerializeToLua emits this node's
 * Lua from its type and hole values, then recurses through the owning Script's NodesById map:
 * nested children come out one level deeper, and the node below is appended on the next line at
 * the same level. One call on the first node of a chain therefore yields the whole chain.
 */
using System;
using System.Linq;

using CraftStudioCommon;
using CraftStudioCommon.Serialization;

using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    //! Describes a script node, i.e. a node in the scripts visual editor
    /*!
        Except for special cases, raw node data are stored as a separate class, stored in this structure as a member
        with a private setter, which is responsible for its own serialization
    */
    public class ScriptNode
    {
        /// <summary>
        /// The link fields of other nodes hold values of this identifier. SerializeToLua resolves
        /// those links by looking them up in the owning Script's NodesById, so this value is what
        /// ties a node into its chain.
        /// </summary>
        public uint NodeId; //!< Unique identifier of this node
        /// <summary>
        /// Only used for editor layout. It is saved and reloaded with the node, but SerializeToLua
        /// never reads it, so moving a node does not change the generated Lua.
        /// </summary>
        public Point Position; //!< Position of the node in the script visual editor
        /// <summary>
        /// Only the constructor assigns it. Deserialize relies on this: it fills the instance the
        /// one-argument constructor created instead of replacing it. NodeType drives the big switch
        /// in SerializeToLua, and HoleValues supplies every operand that switch reads.
        /// </summary>
        public ScriptNodeData Data { get; private set; } //!< User data contained in this node

        //! Constructor
        /*!
            \param _uiNodeId is the unique identifier of the node, handled by the script when creating it
        */
        public ScriptNode( uint _uiNodeId )
            : this( _uiNodeId, Point.Zero, new ScriptNodeData() )
        {
        }

        //! Constructor
        /*!
            \param _uiNodeId is the unique identifier of the node, handled by the script when creating it
            \param _pPosition is the starting position of the node in the visual editor
            \param _data is the content of this node
        */
        public ScriptNode( uint _uiNodeId, Point _pPosition, ScriptNodeData _data )
        {
            NodeId = _uiNodeId;
            Position = _pPosition;
            // The payload is stored as given. The one-argument constructor passes a fresh
            // ScriptNodeData and Point.Zero, which is the starting state Deserialize then
            // overwrites.
            Data = _data;
        }

        /// <summary>
        /// uint.MaxValue is the "not attached" marker tested throughout SerializeToLua, so a real
        /// node must not use that identifier or links to it would read as empty. UpNodeId is saved
        /// and loaded but not read when generating Lua.
        /// </summary>
        public uint UpNodeId = uint.MaxValue; //!< Identifier of the node to which this node is attached above, or set to maximum value
        /// <summary>
        /// When set, SerializeToLua appends the referenced node's Lua after a newline at the same
        /// indentation, which is how statement sequences are built. If and ElseIf also look at that
        /// node's type to decide whether to write their closing end.
        /// </summary>
        public uint DownNodeId = uint.MaxValue; //!< Identifier of the node to which this node is attached under, or set to maximum value
        /// <summary>
        /// Root of a nested body. Events, If, ElseIf, Else, While, For, ForEach and Comment
        /// serialize it one level deeper, and that child follows its own DownNodeId chain, so the
        /// whole body comes out through this single link.
        /// </summary>
        public uint ChildNodeId = uint.MaxValue; //!< Identifier of the node which is nested in this one, or set to maximum value
        /// <summary>
        /// Byte-sized, so hole positions 0 to 254 are usable and 255 is reserved for "none". It is
        /// written as a single byte and is not read when generating Lua.
        /// </summary>
        public byte UpNodeHoleIndex = byte.MaxValue; //!< Index of the hole to which this node is attached, or set to maximum value

        //! Serialize function, used to save a node to a file
        /*!
            \param _writer is a binary writer
        */
        public void Serialize( System.IO.BinaryWriter _writer )
        {
            // The field order here is the file format: four 4-byte unsigned integers (identifier,
            // up, down, child), one hole-index byte, the position, then the payload. Deserialize
            // reads in exactly this order, so moving or inserting a field here without the same
            // change there misaligns every later byte of the file.
            _writer.Write( NodeId );
            _writer.Write( UpNodeId );
            _writer.Write( DownNodeId );
            _writer.Write( ChildNodeId );
            _writer.Write( UpNodeHoleIndex );
            // BinaryWriter has no Point overload of its own, so this call resolves to an extension
            // method. Its counterpart is the ReadPoint call in Deserialize, and the two must agree
            // on layout.
            _writer.Write( Position );
            // The payload writes itself last, and nothing here writes a length for it. The
            // matching ScriptNodeData.Deserialize must consume exactly what was written, or the
            // next node in the stream starts at the wrong byte.
            Data.Serialize( _writer );
        }

        //! Deserialize function, used to open a node from a file
        /*!
            \param _reader is a binary reader
        */
        public static ScriptNode Deserialize( System.IO.BinaryReader _reader, ushort _uiFormatVersion )
        {
            // The one-argument constructor supplies Point.Zero and an empty ScriptNodeData, both
            // replaced or filled below. The identifier is therefore the first 4 bytes consumed,
            // matching the first Write in Serialize.
            ScriptNode node = new ScriptNode( _reader.ReadUInt32() );
            // Each read mirrors one Write in Serialize. Link values come back exactly as stored,
            // including uint.MaxValue for missing links, and nothing here checks them against
            // existing nodes.
            node.UpNodeId = _reader.ReadUInt32();
            node.DownNodeId = _reader.ReadUInt32();
            node.ChildNodeId = _reader.ReadUInt32();
            // A single byte, as written. The value 255 comes back as byte.MaxValue and keeps its
            // "not attached" meaning.
            node.UpNodeHoleIndex = _reader.ReadByte();
            node.Position = _reader.ReadPoint();
            // Only the payload receives the format version, so any per-version layout differences
            // live inside ScriptNodeData. The fixed header above is read the same way for every
            // version.
            node.Data.Deserialize( _reader, _uiFormatVersion );
            return node;
        }

        //! Serialize the node to a Lua script
        /*!
            This function uses node user data to generate Lua code.

            \param _script is the current script
            \param _iIndentationLevel is the tabulation level from the statement containing this node
            \param _uiScriptAPIVersion is the version of the scripting API
            \return a string containing the Lua code
        */
        public string SerializeToLua( Script _script, int _iIndentationLevel, ushort _uiScriptAPIVersion )
        {
            // Initialize string
            string stScript = "";

            // Add indentation for statement
            string stIndentation = new string( ' ', _iIndentationLevel * 4 );
            // Only node types that can be a statement but cannot be a piece get leading spaces;
            // any type flagged as usable as a piece starts flush, whatever its statement flag. At
            // indentation level 2 the prefix is 8 spaces (2 × 4). Closing lines such as end add
            // stIndentation themselves further down.
            if( !Data.NodeTypeInfo.CanBeUsedAsPiece && Data.NodeTypeInfo.CanBeUsedAsStatement )
                stScript = stIndentation;

            // Get and serialize content
            switch( Data.NodeType )
            {
                // Emits a Behavior method whose body is the child chain one level deeper, closed
                // by end and a blank line. For example, an Update event at level 0 with one child
                // gives "function Behavior:Update()", the child indented by four spaces, then
                // "end" followed by two newlines.
                case ScriptNodeType.Event:
                    // Get data
                    string stFunctionName = "";
                    // Only the Message kind sets arguments. Every other kind produces an empty
                    // parameter list, as in "Behavior:Start()".
                    string stFunctionArguments = "";
                    // Hole 0 holds the event kind as a ScriptNodeEventType. A kind not listed in
                    // this switch leaves stFunctionName as the empty string it started with.
                    switch( (ScriptNodeEventType)Data.HoleValues[ 0 ] )
                    {
                        case ScriptNodeEventType.Awake:
                            stFunctionName = "Awake";
                            break;
                        case ScriptNodeEventType.Start:
                            stFunctionName = "Start";
                            break;
                        case ScriptNodeEventType.Update:
                            stFunctionName = "Update";
                            break;
                        // Message handlers take their name from the raw text in hole 1 and get one
                        // parameter named data. Hole 1 must therefore hold a string that is a
                        // valid Lua identifier for the header to parse.
                        case ScriptNodeEventType.Message:
                            stFunctionName = (string)Data.HoleValues[ 1 ];
                            stFunctionArguments = " data ";
                            break;
                    }

                    // Add function definition
                    stScript += "function Behavior:" + stFunctionName + "(" + stFunctionArguments + ")\n";
                    // The child is emitted at level + 1, and the added newline puts end on its own
                    // line. Without a child, the header line is followed directly by end.
                    if( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";
                    // end uses this node's own indentation. The second newline leaves a blank line
                    // before whatever the down-chain step appends, which separates consecutive
                    // event functions.
                    stScript += stIndentation + "end\n\n";

                    break;

                // Writes "if COND then", the body one level in, and end only when no continuation
                // follows. For example, with condition x and one child statement at level 0, the
                // text is "if x then", the indented child, then "end".
                case ScriptNodeType.If:
                    // Get data
                    stScript += "if ";
                    // Hole 0 is the condition socket. Its own SerializeToLua renders whatever is
                    // plugged into it, so the condition can be an arbitrarily nested expression.
                    ScriptNodeHolePluggable condition = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += condition.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " then\n";

                    // A missing child is allowed and yields an empty then-block.
                    if ( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";

                    // If the next statement below is an Else or ElseIf, this node leaves the block
                    // open so that node can write else or elseif and, later, the closing end. The
                    // node below is not emitted here; the general down-chain step after the switch
                    // appends it.
                    bool bAddEnd = true;
                    if( DownNodeId != uint.MaxValue )
                    {
                        // The lookup happens only to inspect the type. Serializing this node is
                        // left to the chaining step at the end of the method.
                        ScriptNode downNode = _script.NodesById[ DownNodeId ];
                        switch( downNode.Data.NodeType )
                        {
                            case ScriptNodeType.Else:
                            case ScriptNodeType.ElseIf:
                                bAddEnd = false;
                                break;
                        }
                    }
                    // When end is skipped, the text so far ends with "then\n" or with the child
                    // plus "\n". The chaining step then adds its own newline before the else or
                    // elseif text.
                    if( bAddEnd )
                        stScript += stIndentation + "end";
                    break;

                // Else closes the whole if-chain by always writing end at its own indentation.
                // This relies on the preceding If or ElseIf having skipped its own end because of
                // the look-ahead above.
                case ScriptNodeType.Else:
                    stScript += "else\n";
                    if ( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";
                    stScript += stIndentation + "end";
                    break;

                // Same shape as If, but with elseif. It applies the same look-ahead, so a run such
                // as If, ElseIf, ElseIf, Else produces a single end, written by the last node of
                // the run.
                case ScriptNodeType.ElseIf:
                    // Get data
                    stScript += "elseif ";
                    // As for If, hole 0 is the condition socket, rendered by the plugged
                    // expression's own serializer.
                    ScriptNodeHolePluggable elseIfCondition = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += elseIfCondition.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " then\n";
                    
                    if ( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";
                    // A separate flag name is used because the If case's bAddEnd is already
                    // declared in the shared switch scope.
                    bool bAddEnd2 = true;
                    if( DownNodeId != uint.MaxValue )
                    {
                        // The variable name repeats the If case's downNode. That compiles because
                        // each declaration sits in its own braced block.
                        ScriptNode downNode = _script.NodesById[ DownNodeId ];
                        switch( downNode.Data.NodeType )
                        {
                            case ScriptNodeType.Else:
                            case ScriptNodeType.ElseIf:
                                bAddEnd2 = false;
                                break;
                        }
                    }
                    if( bAddEnd2 )
                        stScript += stIndentation + "end";

                    break;

                // The loop header ends with do rather than then. end is always written, because
                // while has no continuation clause that could follow it.
                case ScriptNodeType.While:
                    // Get data
                    stScript += "while ";
                    // Hole 0 is the loop condition socket. It is re-evaluated by Lua on each
                    // iteration; here it is only rendered once as text.
                    ScriptNodeHolePluggable whileCondition = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += whileCondition.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " do\n";

                    // Get content
                    if( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";
                    
                    // Finalize
                    stScript += stIndentation + "end";
                    break;

                // Hole 0 is the loop variable name as raw text, and holes 1 and 2 are number
                // sockets for the bounds. No step is emitted, so Lua's default step of 1 applies.
                // With i and bounds rendering as 1 and 10, the header is "for i = 1, 10 do".
                case ScriptNodeType.For:
                    // Get data
                    string stIteratorName = (string)Data.HoleValues[ 0 ];
                    // Both bounds are number holes, rendered inline in the header in hole order:
                    // start first, end second.
                    ScriptNodeHoleNumber forStartNumber = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber forEndNumber = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += "for " + stIteratorName + " = " + forStartNumber.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + forEndNumber.SerializeToLua( _script, _uiScriptAPIVersion ) + " do\n";

                    // Get content
                    if( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";

                    // Finalize
                    stScript += stIndentation + "end";
                    break;

                // Hole 0 chooses the iterator. true selects ipairs, which walks consecutive
                // integer keys from 1 until the first nil; false selects pairs, which visits every
                // key in no set order. With true, i, v and a list rendering as items, the header
                // is "for i, v in ipairs( items ) do".
                case ScriptNodeType.ForEach:
                    // Get data
                    bool bAreAllElementsTheSame = (bool)Data.HoleValues[ 0 ];
                    string stForEachFirstIteratorName = (string)Data.HoleValues[ 1 ];
                    string stForEachSecondIteratorName = (string)Data.HoleValues[ 2 ];
                    // Hole 3 is the table being iterated. It is placed inside the iterator call's
                    // parentheses.
                    ScriptNodeHolePluggable forEachList = (ScriptNodeHolePluggable)Data.HoleValues[ 3 ];
                    string stFunctionNameIterator = bAreAllElementsTheSame ? "ipairs" : "pairs";
                    stScript += "for " + stForEachFirstIteratorName + ", " + stForEachSecondIteratorName + " in " + stFunctionNameIterator + "( " + forEachList.SerializeToLua( _script, _uiScriptAPIVersion ) + " ) do\n";

                    // Get content
                    if( ChildNodeId != uint.MaxValue )
                        stScript += _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n";

                    // Finalize
                    stScript += stIndentation + "end";
                    break;

                // The text becomes a Lua line comment ending in a newline. If the comment has a
                // nested body, that body is wrapped in a do … end block at the comment's
                // indentation. The block still executes, with the comment sitting above it as a
                // label.
                case ScriptNodeType.Comment:
                    // Get data
                    stScript += "-- " + (string)Data.HoleValues[ 0 ] + "\n";
                    if( ChildNodeId != uint.MaxValue )
                        stScript += stIndentation + "do\n" + _script.NodesById[ ChildNodeId ].SerializeToLua( _script, _iIndentationLevel + 1, _uiScriptAPIVersion ) + "\n" + stIndentation + "end\n";
                    break;

                // Hole 0 is operator text inserted verbatim between the two operand sockets. The
                // whole expression is parenthesized so nested operator nodes keep the editor's
                // grouping. For example, operator text and with operands a and b gives "( a and b
                // )".
                case ScriptNodeType.BooleanOp:
                    // Get data
                    string stBooleanOp = (string)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable boolOpLeftConditionPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    // Holes 1 and 2 are the left and right operands, emitted in that order.
                    ScriptNodeHolePluggable boolOpRightConditionPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 2 ];
                    stScript += "( " + boolOpLeftConditionPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " " + stBooleanOp + " ";
                    stScript += boolOpRightConditionPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Emits "( not x )". The parentheses keep the negation bound to its operand when
                // the result is dropped into a larger expression.
                case ScriptNodeType.BooleanNot:
                    // Get data
                    ScriptNodeHoleBoolean booleanPluggable = (ScriptNodeHoleBoolean)Data.HoleValues[ 0 ];
                    stScript += "( not ";
                    stScript += booleanPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Declares a local. The initializer is written only when a node is plugged into
                // hole 1, so an empty socket yields just "local name", which Lua initializes to
                // nil.
                case ScriptNodeType.DefineLocalVariable:
                    // Get data
                    stScript += "local " + (string)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable localDefinitionValuePluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    // An unplugged socket is recognized by its NodeId being uint.MaxValue, the
                    // same "no link" marker the node links use.
                    if( localDefinitionValuePluggable.NodeId != uint.MaxValue )
                    {
                        stScript += " = ";
                        stScript += localDefinitionValuePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    }
                    break;

                // Assignment always gets a right-hand side: an empty socket becomes nil, as in
                // "score = nil". The target name in hole 0 is written as raw text.
                case ScriptNodeType.SetValue:
                    // Get data
                    stScript += (string)Data.HoleValues[ 0 ];
                    stScript += " = ";
                    ScriptNodeHolePluggable definitionValuePluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += definitionValuePluggable.NodeId != uint.MaxValue ? definitionValuePluggable.SerializeToLua( _script, _uiScriptAPIVersion ) : "nil";
                    break;

                // Emits the variable name from hole 0 as is. No quoting or validation is applied,
                // so it must already be a valid Lua name.
                case ScriptNodeType.GetValue:
                    // Get data
                    stScript += (string)Data.HoleValues[ 0 ];
                    break;

                // A fixed expression with no holes.
                case ScriptNodeType.SelfGameObject:
                    stScript += "self.gameObject";
                    break;

                // Turning the raw text into a Lua literal is delegated to the ToLuaString
                // extension. The same helper formats the message name in GameObjectSendMessage.
                case ScriptNodeType.StringValue:
                    stScript += ( (string)Data.HoleValues[ 0 ] ).ToLuaString();
                    break;

                // Invariant culture forces a dot as the decimal separator whatever the machine's
                // locale. Under a comma-decimal culture, 1.5 would otherwise print as "1,5", which
                // Lua reads as two values inside an argument list.
                case ScriptNodeType.NumberValue:
                    stScript += ( (double)Data.HoleValues[ 0 ] ).ToString( System.Globalization.CultureInfo.InvariantCulture );
                    break;

                // Written by hand because bool.ToString gives "True" and "False", which Lua would
                // treat as variable names rather than boolean literals.
                case ScriptNodeType.BooleanValue:
                    stScript += (bool)Data.HoleValues[ 0 ] ? "true" : "false";
                    break;

                case ScriptNodeType.NilValue:
                    stScript += "nil";
                    break;

                // The arithmetic counterpart of BooleanOp. Hole 0 is spliced verbatim as the
                // operator between two sockets, and the parentheses keep evaluation order when
                // such nodes nest, as in "( ( a + b ) * c )".
                case ScriptNodeType.BigFourOp:
                    // Get data
                    string stBigFourOpType = (string)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable bigFourOpLeftPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    ScriptNodeHolePluggable bigFourOpRightPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 2 ];
                    stScript += "( " + bigFourOpLeftPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " " + stBigFourOpType + " ";
                    stScript += bigFourOpRightPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Uses Lua's .. operator. It is parenthesized like the other binary nodes, so
                // chained concatenations keep the editor's grouping, e.g. "( ( a .. b ) .. c )".
                case ScriptNodeType.Concatenate:
                    // Get data
                    ScriptNodeHolePluggable concatenatePluggable1 = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable concatenatePluggable2 = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += "( " + concatenatePluggable1.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " .. ";
                    stScript += concatenatePluggable2.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The comparison operator text from hole 0 is inserted verbatim, so it must be a
                // Lua operator such as ==, ~= or <. The result has the form "( left op right )".
                case ScriptNodeType.Compare:
                    // Get data
                    string stCompareType = (string)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable compareLeftPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    ScriptNodeHolePluggable compareRightPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 2 ];
                    stScript += "( " + compareLeftPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " " + stCompareType + " ";
                    stScript += compareRightPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // A single number socket wrapped in a math.abs call.
                case ScriptNodeType.MathAbs:
                    ScriptNodeHoleNumber mathAbsPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    stScript += "math.abs( " + mathAbsPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 0's text becomes the function name after "math.". For example, text floor
                // with an operand rendering as x gives "math.floor( x )".
                case ScriptNodeType.MathRoundFloorCeil:
                    // Get data
                    string stFunctionRoundFloorCeilType = (string)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathRoundFloorCeilPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "math." + stFunctionRoundFloorCeilType + "( " + mathRoundFloorCeilPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 0 picks math.max when true and math.min when false. Both operands are
                // number sockets, written in hole order.
                case ScriptNodeType.MathMinMax:
                    // Get data
                    bool isMax = (bool)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathMinMaxFirstPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber mathMinMaxSecondPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += ( isMax ? "math.max( " : "math.min( " ) + mathMinMaxFirstPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + mathMinMaxSecondPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Three number sockets emitted in hole order: value, lower bound, upper bound.
                case ScriptNodeType.MathClamp:
                    // Get data
                    ScriptNodeHoleNumber mathClampFirstPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathClampMinPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber mathClampMaxPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += "math.clamp( " + mathClampFirstPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + mathClampMinPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + mathClampMaxPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The float variant calls math.randomrange with both bounds. The integer variant
                // below calls math.random with the same two sockets; only the emitted function
                // name differs between the two cases.
                case ScriptNodeType.MathRandomFloat:
                    // Get data
                    ScriptNodeHoleNumber mathRandomRangePluggableX = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathRandomRangePluggableY = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "math.randomrange( ";
                    stScript += mathRandomRangePluggableX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", ";
                    stScript += mathRandomRangePluggableY.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript +=" )";
                    break;

                // Holes 0 and 1 are the lower and upper bounds, emitted in that order.
                case ScriptNodeType.MathRandomInt:
                    // Get data
                    ScriptNodeHoleNumber mathRandomPluggableX = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathRandomPluggableY = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "math.random( ";
                    stScript += mathRandomPluggableX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", ";
                    stScript += mathRandomPluggableY.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript +=" )";
                    break;

                // Hole 0's text is the math function name, spliced in the same way as the rounding
                // node above.
                case ScriptNodeType.MathCosSinTan:
                    // Get data
                    string stCosSinTanOperator = (string)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathCosSinTanPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "math." + stCosSinTanOperator + "( " + mathCosSinTanPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 0 is y and hole 1 is x, matching atan2's y-first argument order.
                case ScriptNodeType.MathAtan2:
                    // Get data
                    ScriptNodeHoleNumber atan2YPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber atan2XPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "math.atan2( " + atan2YPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + atan2XPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 0's text names the conversion function under "math.". The operand comes
                // from hole 1.
                case ScriptNodeType.MathDegreesRadians:
                    // Get data
                    string stDegreesRadiansOperator = (string)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mathDegreesRadiansPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "math." + stDegreesRadiansOperator + "( " + mathDegreesRadiansPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Uses colon syntax, Vector3:New, which passes the Vector3 table itself as the
                // first argument. The single-value variant below makes the same call with one
                // argument instead of three.
                case ScriptNodeType.Vector3New:
                    // Get data
                    ScriptNodeHoleNumber vect3XPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber vect3YPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber vect3ZPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += "Vector3:New( " + vect3XPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3YPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3ZPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.Vector3NewSingle:
                    // Get data
                    ScriptNodeHoleNumber vect3SingleValue = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    stScript += "Vector3:New( " + vect3SingleValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The method is called on the vector expression itself. Hole 1 set to true selects
                // :SqrLength(), false selects :Length().
                case ScriptNodeType.Vector3Length:
                    // Get data
                    ScriptNodeHoleVector3 vect3LengthPluggable = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    bool bVect3LengthSquared = (bool)Data.HoleValues[ 1 ];
                    stScript += vect3LengthPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ( bVect3LengthSquared ? ":SqrLength()" : ":Length()" );
                    break;

                // Uses dot syntax, so both vectors are explicit arguments and no receiver is
                // passed implicitly.
                case ScriptNodeType.Vector3Distance:
                    // Get data
                    ScriptNodeHoleVector3 vect3Distance1Pluggable = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 vect3Distance2Pluggable = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += "Vector3.Distance( " + vect3Distance1Pluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3Distance2Pluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Normalize and Normalized below differ only in the method name emitted. Both are
                // called on the vector expression from hole 0.
                case ScriptNodeType.Vector3Normalize:
                    // Get data
                    ScriptNodeHoleVector3 vect3NormalizePluggable = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    stScript += vect3NormalizePluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Normalize()";
                    break;

                case ScriptNodeType.Vector3Normalized:
                    // Get data
                    ScriptNodeHoleVector3 vect3NormalizedPluggable = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    stScript += vect3NormalizedPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Normalized()";
                    break;

                // Hole 3 is the function name on Vector3. It is written first even though it is
                // read from the highest hole, and it is followed by the two vectors and the factor
                // from holes 0, 1 and 2.
                case ScriptNodeType.Vector3Interpolation:
                    // Get data
                    ScriptNodeHoleVector3 vect3InterpolationPluggable1 = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 vect3InterpolationPluggable2 = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber vect3InterpolationFactor = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    string stVect3InterpolationType = (string)Data.HoleValues[ 3 ];
                    stScript += "Vector3." + stVect3InterpolationType + "( " + vect3InterpolationPluggable1.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3InterpolationPluggable2.SerializeToLua( _script, _uiScriptAPIVersion ) + "," + vect3InterpolationFactor.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Cross, Dot and Angle below share one shape: a Vector3 function called with the
                // two vector sockets in hole order.
                case ScriptNodeType.Vector3Cross:
                    // Get data
                    ScriptNodeHoleVector3 vect3CrossPluggable1 = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 vect3CrossPluggable2 = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += "Vector3.Cross( " + vect3CrossPluggable1.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3CrossPluggable2.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.Vector3Dot:
                    // Get data
                    ScriptNodeHoleVector3 vect3DotPluggable1 = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 vect3DotPluggable2 = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += "Vector3.Dot( " + vect3DotPluggable1.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3DotPluggable2.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.Vector3Angle:
                    // Get data
                    ScriptNodeHoleVector3 vect3AnglePluggable1 = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 vect3AnglePluggable2 = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += "Vector3.Angle( " + vect3AnglePluggable1.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3AnglePluggable2.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Despite the node type's name, the emitted call is Vector3.Rotate, with the
                // vector from hole 0 and the quaternion from hole 1.
                case ScriptNodeType.Vector3Transform:
                    // Get data
                    ScriptNodeHoleVector3 vect3TransformPluggable1 = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleQuaternion vect3TransformPluggable2 = (ScriptNodeHoleQuaternion)Data.HoleValues[ 1 ];
                    stScript += "Vector3.Rotate( " + vect3TransformPluggable1.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + vect3TransformPluggable2.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Origin first, then direction, both vector sockets, passed to Ray:New.
                case ScriptNodeType.RayNew:
                    // Get data
                    ScriptNodeHoleVector3 rayNewPluggableOrigin = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 rayNewPluggableDirection = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += "Ray:New( " + rayNewPluggableOrigin.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + rayNewPluggableDirection.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 1 switches between two method families, and hole 2's text is spliced into
                // the method name. With text T, the output is "ray:GetTHitInfo( obj )" when hole 1
                // is true and "ray:IntersectsT( obj )" when it is false. Hole 3 supplies obj.
                case ScriptNodeType.RayIntersects:
                    // Get data
                    ScriptNodeHolePluggable rayIntersectsPluggableRay = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    bool bRayIntersectsPluggableSetter = (bool)Data.HoleValues[ 1 ];
                    string stRayIntersectsPluggableObject = (string)Data.HoleValues[ 2 ];
                    ScriptNodeHolePluggable rayIntersectsPluggableObject = (ScriptNodeHolePluggable)Data.HoleValues[ 3 ];
                    stScript += bRayIntersectsPluggableSetter ? ( rayIntersectsPluggableRay.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Get" + stRayIntersectsPluggableObject + "HitInfo( " + rayIntersectsPluggableObject.SerializeToLua( _script, _uiScriptAPIVersion ) + " )" ) : ( rayIntersectsPluggableRay.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Intersects" + stRayIntersectsPluggableObject + "( " + rayIntersectsPluggableObject.SerializeToLua( _script, _uiScriptAPIVersion ) + " )" );
                    break;

                // The normal vector comes from hole 0 and the offset number from hole 1.
                case ScriptNodeType.PlaneNew:
                    // Get data
                    ScriptNodeHoleVector3 planeNewPluggableNormal = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber planeNewPluggableOffset = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "Plane:New( " + planeNewPluggableNormal.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + planeNewPluggableOffset.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Axis vector first, then angle number, passed to Quaternion:FromAxisAngle.
                case ScriptNodeType.QuaternionFromAxisAngle:
                    // Get data
                    ScriptNodeHoleVector3 quatFromAxisAnglePluggableAxis = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber quatFromAxisAnglePluggableAngle = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "Quaternion:FromAxisAngle( " + quatFromAxisAnglePluggableAxis.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + quatFromAxisAnglePluggableAngle.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Source and target quaternions come from holes 0 and 1, and the interpolation
                // factor from hole 2.
                case ScriptNodeType.QuaternionSlerp:
                    // Get data
                    ScriptNodeHoleQuaternion quatSlerpPluggableSource = (ScriptNodeHoleQuaternion)Data.HoleValues[ 0 ];
                    ScriptNodeHoleQuaternion quatSlerpPluggableTarget = (ScriptNodeHoleQuaternion)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber quatSlerpPluggableFactor = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += "Quaternion.Slerp( " + quatSlerpPluggableSource.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + quatSlerpPluggableTarget.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + quatSlerpPluggableFactor.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Prints whatever expression is plugged into hole 0.
                case ScriptNodeType.Print:
                    // Get data
                    ScriptNodeHolePluggable printPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += "print( ";
                    stScript += printPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Both arguments are string holes, type first and then name. A string hole can
                // carry either typed text or a plugged node, as the NodeId and RawValue test in
                // GetTextWidth shows.
                case ScriptNodeType.FindAsset:
                    // Get data
                    ScriptNodeHoleString assetTypePluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    ScriptNodeHoleString assetNamePluggable = (ScriptNodeHoleString)Data.HoleValues[ 1 ];
                    stScript += "CS.FindAsset( ";
                    stScript += assetTypePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ", ";
                    stScript += assetNamePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Hole 0 is a general socket rather than a string hole, so any expression can name
                // the scene.
                case ScriptNodeType.LoadScene:
                    // Get data
                    ScriptNodeHolePluggable loadScenePluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += "CS.LoadScene( ";
                    stScript += loadScenePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // AppendScene and AppendScenePiece produce identical text. Within this method they
                // can differ only through the indentation-prefix check at the top, which reads
                // Data.NodeTypeInfo.
                case ScriptNodeType.AppendScene:
                case ScriptNodeType.AppendScenePiece:
                    // Get data
                    ScriptNodeHolePluggable appendScenePluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable appendScenePositionPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += "CS.AppendScene( ";
                    stScript += appendScenePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ", ";
                    stScript += appendScenePositionPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Three arguments in hole order: a string hole, then two general sockets.
                case ScriptNodeType.Instantiate:
                    // Get data
                    ScriptNodeHoleString instantiateCategoryPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable instantiatePluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    ScriptNodeHolePluggable instantiatePositionPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 2 ];
                    stScript += "CS.Instantiate( ";
                    stScript += instantiateCategoryPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ", ";
                    stScript += instantiatePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ", ";
                    stScript += instantiatePositionPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // A single string hole gives the name to search for.
                case ScriptNodeType.FindGameObject:
                    // Get data
                    ScriptNodeHoleString findGameObjectPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    stScript += "CS.FindGameObject( ";
                    stScript += findGameObjectPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The parent argument is written only when a node is plugged into hole 1. An empty
                // socket therefore gives "CS.CreateGameObject( name )" with one argument.
                case ScriptNodeType.CreateGameObject:
                    // Get data
                    ScriptNodeHoleString createGameObjectPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable gameObjectParentPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += "CS.CreateGameObject( ";
                    stScript += createGameObjectPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    if( gameObjectParentPluggable.NodeId != uint.MaxValue )
                        stScript += ", " + gameObjectParentPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Hole 0 supplies the object to destroy.
                case ScriptNodeType.Destroy:
                    // Get data
                    ScriptNodeHolePluggable destroyPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += "CS.Destroy( " + destroyPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // A fixed call with no holes.
                case ScriptNodeType.Exit:
                    stScript += "CS.Exit()";
                    break;

                // The four input queries that follow each take one string hole and differ only in
                // the CS.Input function they name.
                case ScriptNodeType.InputGetAxisValue:
                    ScriptNodeHoleString inputGetAxesAxisPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    stScript += "CS.Input.GetAxisValue( ";
                    stScript += inputGetAxesAxisPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.InputIsButtonDown:
                    ScriptNodeHoleString inputGetAxesButtonPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    stScript += "CS.Input.IsButtonDown( ";
                    stScript += inputGetAxesButtonPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.InputWasButtonJustPressed:
                    ScriptNodeHoleString inputGetAxesButtonPressedPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    stScript += "CS.Input.WasButtonJustPressed( ";
                    stScript += inputGetAxesButtonPressedPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.InputWasButtonJustReleased:
                    ScriptNodeHoleString inputGetAxesButtonReleasedPluggable = (ScriptNodeHoleString)Data.HoleValues[ 0 ];
                    stScript += "CS.Input.WasButtonJustReleased( ";
                    stScript += inputGetAxesButtonReleasedPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The visibility flag is a boolean socket, so it can be a literal or an expression
                // computed at run time.
                case ScriptNodeType.InputSetMouseVisible:
                    ScriptNodeHoleBoolean inputVisiblePluggable = (ScriptNodeHoleBoolean)Data.HoleValues[ 0 ];
                    stScript += "CS.Input.SetMouseVisible( " + inputVisiblePluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 0 set to true emits UnlockMouse() and false emits LockMouse(). The flag is
                // resolved here, so the choice is fixed in the generated text.
                case ScriptNodeType.InputLockOrUnlockMouse:
                    bool bLockState = (bool)Data.HoleValues[ 0 ];
                    stScript += "CS.Input." + ( bLockState ? "UnlockMouse()" : "LockMouse()" );
                    break;

                // Hole 0 set to true emits GetMouseDelta() and false emits GetMousePosition().
                // Neither call takes arguments.
                case ScriptNodeType.InputGetMousePositionOrDelta:
                    bool bIsDelta = (bool)Data.HoleValues[ 0 ];
                    stScript += "CS.Input.GetMouse" + ( bIsDelta ? "Delta()" : "Position()" );
                    break;

                case ScriptNodeType.ScreenGetSize:
                    stScript += "CS.Screen.GetSize()";
                    break;

                // Width comes from hole 0 and height from hole 1, emitted in that order.
                case ScriptNodeType.ScreenSetSize:
                    // Get data
                    ScriptNodeHoleNumber windowWidthPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber windowHeightPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += "CS.Screen.SetSize( " + windowWidthPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + windowHeightPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The boolean socket is rendered directly as the single argument.
                case ScriptNodeType.ScreenSetResizable:
                    // Get data
                    ScriptNodeHoleBoolean resizablePluggable = (ScriptNodeHoleBoolean)Data.HoleValues[ 0 ];
                    stScript += "CS.Screen.SetResizable( " + resizablePluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.AudioSetMasterVolume:
                    // Get data
                    ScriptNodeHoleNumber masterVolumePluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 0 ];
                    stScript += "CS.Audio.SetMasterVolume( " + masterVolumePluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // A single vector socket is passed as the gravity value.
                case ScriptNodeType.PhysicsSetGravity:
                    // Get data
                    ScriptNodeHoleVector3 gravityPluggable = (ScriptNodeHoleVector3)Data.HoleValues[ 0 ];
                    stScript += "CS.Physics.SetGravity( " + gravityPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The game object cases call methods on whatever expression hole 0 renders. When
                // it renders as obj, this gives "obj:GetName()".
                case ScriptNodeType.GameObjectGetName:
                    // Get data
                    ScriptNodeHolePluggable gameObjectGetPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectGetPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetName()";
                    break;

                case ScriptNodeType.GameObjectSetName:
                    // Get data
                    ScriptNodeHolePluggable gameObjectSetPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The new name is a string hole, so it can be typed text or a plugged
                    // expression.
                    ScriptNodeHoleString gameObjectName = (ScriptNodeHoleString)Data.HoleValues[ 1 ];
                    stScript += gameObjectSetPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetName( " + gameObjectName.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.GameObjectGetParent:
                    // Get data
                    ScriptNodeHolePluggable gameObjectGetParentPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectGetParentPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetParent()";
                    break;

                case ScriptNodeType.GameObjectSetParent:
                    // Get data
                    ScriptNodeHolePluggable gameObjectSetParentPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // Hole 0 is the child object and hole 1 the new parent. Both are general
                    // sockets.
                    ScriptNodeHolePluggable gameObjectSetParentPluggableParent = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += gameObjectSetParentPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetParent( " + gameObjectSetParentPluggableParent.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.GameObjectFindChild:
                    // Get data
                    ScriptNodeHolePluggable gameObjectFindChildPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The child name to search for comes from string hole 1.
                    ScriptNodeHoleString gameObjectFindChildName = (ScriptNodeHoleString)Data.HoleValues[ 1 ];
                    stScript += gameObjectFindChildPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":FindChild( " + gameObjectFindChildName.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.GameObjectGetChildren:
                    // Get data
                    ScriptNodeHolePluggable gameObjectGetChildrenPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectGetChildrenPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetChildren()";
                    break;

                // The component type argument is cast inline from string hole 1 rather than stored
                // in a local first.
                case ScriptNodeType.GameObjectGetComponent:
                    // Get data
                    ScriptNodeHolePluggable gameObjectGetComponentPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectGetComponentPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetComponent( ";
                    stScript += ( (ScriptNodeHoleString)Data.HoleValues[ 1 ] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.GameObjectCreateComponent:
                    // Get data
                    ScriptNodeHolePluggable gameObjectCreateComponentPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectCreateComponentPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":CreateComponent( ";
                    stScript += ( (ScriptNodeHoleString)Data.HoleValues[ 1 ] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.GameObjectGetScriptedBehavior:
                    // Get data
                    ScriptNodeHolePluggable gameObjectGetScriptedBehaviorPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectGetScriptedBehaviorPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    // From API version 4 on, the method is GetScriptedBehavior; earlier versions
                    // use GetScriptedBehaviorByScript with the same argument. Version 3 emits
                    // "obj:GetScriptedBehaviorByScript( s )".
                    if( _uiScriptAPIVersion >= 4 )
                        stScript += ":GetScriptedBehavior( ";
                    else
                        stScript += ":GetScriptedBehaviorByScript( ";
                    stScript += ( (ScriptNodeHolePluggable)Data.HoleValues[ 1 ] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Unlike the getter above, this uses one method name for every API version.
                case ScriptNodeType.GameObjectCreateScriptedBehavior:
                    // Get data
                    ScriptNodeHolePluggable gameObjectCreateScriptedBehaviorPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += gameObjectCreateScriptedBehaviorPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":CreateScriptedBehavior( ";
                    stScript += ( (ScriptNodeHolePluggable)Data.HoleValues[ 1 ] ).SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.GameObjectSendMessage:
                    // Get data
                    ScriptNodeHolePluggable gameObjectSendMessageNode = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The message name is raw text turned into a string literal by ToLuaString,
                    // so, unlike a socket, it cannot come from a plugged node. Hole 2 supplies the
                    // second argument.
                    string stMessageName = (string)Data.HoleValues[ 1 ];
                    stScript += gameObjectSendMessageNode.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SendMessage( " + stMessageName.ToLuaString() + ", " + ( (ScriptNodeHolePluggable)Data.HoleValues[ 2 ] ).SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Transform setters reach the component through ".transform" on the game object
                // expression in hole 0. Hole 2 set to true inserts Local, giving
                // "obj.transform:SetLocalPosition( v )"; false gives ":SetPosition( v )".
                case ScriptNodeType.TransformSetPosition:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableSetPosition = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableSetPosition.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    ScriptNodeHoleVector3 transformPositionValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    bool bSetPositionLocal = (bool)Data.HoleValues[ 2 ];
                    string stTransformSetPositionType = bSetPositionLocal ? "Local" : "";
                    stScript += ":Set" + stTransformSetPositionType + "Position( ";
                    stScript += transformPositionValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Same pattern as SetPosition, with a quaternion hole at 1 and the Local flag at
                // 2.
                case ScriptNodeType.TransformSetOrientation:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableSetOrientation = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableSetOrientation.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    ScriptNodeHoleQuaternion transformOrientationValue = (ScriptNodeHoleQuaternion)Data.HoleValues[ 1 ];
                    bool bSetOrientationLocal = (bool)Data.HoleValues[ 2 ];
                    string stTransformSetOrientationType = bSetOrientationLocal ? "Local" : "";
                    stScript += ":Set" + stTransformSetOrientationType + "Orientation( ";
                    stScript += transformOrientationValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Same pattern again, with a vector of Euler angles at hole 1 and the Local flag
                // at 2.
                case ScriptNodeType.TransformSetEulerAngles:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableSetEulerAngles = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableSetEulerAngles.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    ScriptNodeHoleVector3 transformEulerAnglesValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    bool bSetEulerAnglesLocal = (bool)Data.HoleValues[ 2 ];
                    string stTransformSetEulerAnglesType = bSetEulerAnglesLocal ? "Local" : "";
                    stScript += ":Set" + stTransformSetEulerAnglesType + "EulerAngles( ";
                    stScript += transformEulerAnglesValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // No flag is read here, so the call is always SetLocalScale.
                case ScriptNodeType.TransformSetLocalScale:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableSetLocalScale = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableSetLocalScale.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    ScriptNodeHoleVector3 transformLocalScaleValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += ":SetLocalScale( ";
                    stScript += transformLocalScaleValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The getters read their Local flag from hole 1, since they have no value hole.
                // For example, true gives "obj.transform:GetLocalPosition()".
                case ScriptNodeType.TransformGetPosition:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableGetPosition = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableGetPosition.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    bool bGetPositionLocal = (bool)Data.HoleValues[ 1 ];
                    string stTransformGetPositionType = bGetPositionLocal ? "Local" : "";
                    stScript += ":Get" + stTransformGetPositionType + "Position()";
                    break;

                case ScriptNodeType.TransformGetOrientation:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableGetOrientation = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableGetOrientation.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    bool bGetOrientationLocal = (bool)Data.HoleValues[ 1 ];
                    string stTransformGetOrientationType = bGetOrientationLocal ? "Local" : "";
                    stScript += ":Get" + stTransformGetOrientationType + "Orientation()";
                    break;

                // Same Local flag scheme as the two getters above, applied to Euler angles.
                case ScriptNodeType.TransformGetEulerAngles:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableGetEulerAngles = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableGetEulerAngles.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    bool bGetEulerAnglesLocal = (bool)Data.HoleValues[ 1 ];
                    string stTransformGetEulerAnglesType = bGetEulerAnglesLocal ? "Local" : "";
                    stScript += ":Get" + stTransformGetEulerAnglesType + "EulerAngles()";
                    break;

                // Like SetLocalScale, there is no flag; the call is always GetLocalScale().
                case ScriptNodeType.TransformGetLocalScale:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableGetLocalScale = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableGetLocalScale.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    stScript += ":GetLocalScale()";
                    break;

                // Here the mode is text at hole 2, while the vector sits at hole 1. The text
                // Global maps to a bare ":Move(", and any other text is appended to Move verbatim.
                case ScriptNodeType.TransformMove:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableMove = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableMove.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    string stTranslateType = (string)Data.HoleValues[ 2 ];
                    if( stTranslateType == "Global" )
                        stTranslateType = "";
                    stScript += ":Move" + stTranslateType + "( ";
                    ScriptNodeHoleVector3 transformTranslateValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += transformTranslateValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The Local flag is read from hole 2 before the quaternion in hole 1, because the
                // method name is built before its argument.
                case ScriptNodeType.TransformRotate:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableRotate = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableRotate.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    bool bRotateLocal = (bool)Data.HoleValues[ 2 ];
                    string stTransformRotateType = bRotateLocal ? "Local" : "";
                    stScript += ":Rotate" + stTransformRotateType + "( ";
                    ScriptNodeHoleQuaternion transformRotateValue = (ScriptNodeHoleQuaternion)Data.HoleValues[ 1 ];
                    stScript += transformRotateValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Same ordering as Rotate, with a vector of Euler angles as the argument.
                case ScriptNodeType.TransformRotateEulerAngles:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableRotateEulerAngles = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableRotateEulerAngles.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    bool bRotateEulerAnglesLocal = (bool)Data.HoleValues[ 2 ];
                    string stTransformRotateEulerAnglesType = bRotateEulerAnglesLocal ? "Local" : "";
                    stScript += ":Rotate" + stTransformRotateEulerAnglesType + "EulerAngles( ";
                    ScriptNodeHoleVector3 transformRotateEulerAnglesValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += transformRotateEulerAnglesValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Hole 1 is the target point vector.
                case ScriptNodeType.TransformLookAt:
                    // Get data
                    ScriptNodeHolePluggable transformPluggableLookAt = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += transformPluggableLookAt.SerializeToLua( _script, _uiScriptAPIVersion ) + ".transform";
                    stScript += ":LookAt( ";
                    ScriptNodeHoleVector3 transformLookAtValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += transformLookAtValue.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Hole 1 is a general socket, so a CameraProjectionMode node can be plugged in to
                // supply the value.
                case ScriptNodeType.CameraSetProjectionMode:
                    // Get data
                    ScriptNodeHolePluggable cameraSetProjectionModeCamera = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable cameraSetProjectionModeValue = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += cameraSetProjectionModeCamera.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetProjectionMode( " + cameraSetProjectionModeValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Emits a constant by appending hole 0's text to "Camera.ProjectionMode.". Text M
                // gives "Camera.ProjectionMode.M".
                case ScriptNodeType.CameraProjectionMode:
                    // Get data
                    string stCameraProjectionMode = (string)Data.HoleValues[ 0 ];
                    stScript += "Camera.ProjectionMode." + stCameraProjectionMode;
                    break;

                // The field of view comes from the number socket in hole 1.
                case ScriptNodeType.CameraSetFOV:
                    // Get data
                    ScriptNodeHolePluggable cameraSetFovCamera = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber cameraSetFov = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += cameraSetFovCamera.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetFOV( " + cameraSetFov.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.CameraSetOrthographicScale:
                    // Get data
                    ScriptNodeHolePluggable cameraSetOrthographicScaleCamera = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber cameraSetOrthographicScale = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += cameraSetOrthographicScaleCamera.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetOrthographicScale( " + cameraSetOrthographicScale.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Hole 1's text completes the getter name, so the same node reads either value
                // depending on that text. Text T gives "cam:GetT()".
                case ScriptNodeType.CameraGetFOVOrthographicScale:
                    // Get data
                    ScriptNodeHolePluggable cameraGetFovPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    string stFovOrthographicScaleGet= (string)Data.HoleValues[ 1 ];
                    stScript += cameraGetFovPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":Get" + stFovOrthographicScaleGet + "()";
                    break;

                // The viewport x and y are number sockets at holes 1 and 2.
                case ScriptNodeType.CameraSetRenderViewportPosition:
                    // Get data
                    ScriptNodeHolePluggable cameraSetRenderViewportPositionCamera = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber cameraSetRenderViewportPositionX = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber cameraSetRenderViewportPositionY = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += cameraSetRenderViewportPositionCamera.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetRenderViewportPosition( ";
                    stScript += cameraSetRenderViewportPositionX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + cameraSetRenderViewportPositionY.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The viewport width and height are number sockets at holes 1 and 2.
                case ScriptNodeType.CameraSetRenderViewportSize:
                    // Get data
                    ScriptNodeHolePluggable cameraSetRenderViewportSizeCamera = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber cameraSetRenderViewportSizeWidth = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber cameraSetRenderViewportSizeHeight = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += cameraSetRenderViewportSizeCamera.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetRenderViewportSize( ";
                    stScript += cameraSetRenderViewportSizeWidth.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + cameraSetRenderViewportSizeHeight.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The offset argument in hole 1 is a general socket, passed through as is.
                case ScriptNodeType.CameraCreateRay:
                    // Get data
                    ScriptNodeHolePluggable cameraPluggableCreateRay = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable createRayOffsetPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += cameraPluggableCreateRay.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":CreateRay( ";
                    stScript += createRayOffsetPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // Opacity is a number socket, so it can be computed at run time.
                case ScriptNodeType.RendererSetOpacity:
                    // Get data
                    ScriptNodeHolePluggable rendererSetOpacityRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber rendererOpacityPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += rendererSetOpacityRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetOpacity( ";
                    stScript += rendererOpacityPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.RendererGetOpacity:
                    // Get data
                    ScriptNodeHolePluggable rendererGetOpacityRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += rendererGetOpacityRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetOpacity()";
                    break;

                // Hole 0 is the renderer and hole 1 the model expression.
                case ScriptNodeType.ModelRendererSetModel:
                    // Get data
                    ScriptNodeHolePluggable modelRendererSetModelRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable modelPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += modelRendererSetModelRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetModel( ";
                    stScript += modelPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.ModelRendererGetModel:
                    // Get data
                    ScriptNodeHolePluggable modelRendererGetModelRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += modelRendererGetModelRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetModel()";
                    break;

                case ScriptNodeType.ModelRendererSetAnimation:
                    // Get data
                    ScriptNodeHolePluggable modelRendererSetAnimationRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable animationPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += modelRendererSetAnimationRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetAnimation( ";
                    stScript += animationPluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.ModelRendererGetAnimation:
                    // Get data
                    ScriptNodeHolePluggable modelRendererGetAnimationRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += modelRendererGetAnimationRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetAnimation()";
                    break;

                // The time value is a number socket rendered as the single argument.
                case ScriptNodeType.ModelRendererSetAnimationTime:
                    // Get data
                    ScriptNodeHolePluggable modelRendererSetAnimationTimeRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber animationTimePluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += modelRendererSetAnimationTimeRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetAnimationTime( ";
                    stScript += animationTimePluggable.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The loop flag is a boolean socket rather than a fixed flag, so unlike the Local
                // flags it stays an expression in the generated Lua.
                case ScriptNodeType.ModelRendererStartAnimationPlayback:
                    // Get data
                    ScriptNodeHolePluggable modelRendererStartAnimationPlaybackRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleBoolean loopAnimation = (ScriptNodeHoleBoolean)Data.HoleValues[ 1 ];
                    stScript += modelRendererStartAnimationPlaybackRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":StartAnimationPlayback( ";
                    stScript += loopAnimation.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.ModelRendererStopAnimationPlayback:
                    // Get data
                    ScriptNodeHolePluggable modelRendererStopAnimationPlaybackRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += modelRendererStopAnimationPlaybackRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":StopAnimationPlayback()";
                    break;

                case ScriptNodeType.ModelRendererIsAnimationPlaying:
                    // Get data
                    ScriptNodeHolePluggable modelRendererIsAnimationPlayingRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += modelRendererIsAnimationPlayingRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":IsAnimationPlaying()";
                    break;

                // The block name is a string hole, rendered as the single argument.
                case ScriptNodeType.ModelRendererGetBlockTransform:
                    // Get data
                    ScriptNodeHolePluggable modelRendererGetBlockTransformRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleString blockName = (ScriptNodeHoleString)Data.HoleValues[ 1 ];
                    stScript += modelRendererGetBlockTransformRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetBlockTransform( ";
                    stScript += blockName.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                // The map renderer setters and getters below mirror the model renderer ones: hole
                // 0 is the receiver and hole 1, when present, is the argument.
                case ScriptNodeType.MapRendererSetMap:
                    // Get data
                    ScriptNodeHolePluggable mapRendererSetMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable map = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += mapRendererSetMapRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetMap( ";
                    stScript += map.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.MapRendererGetMap:
                    // Get data
                    ScriptNodeHolePluggable mapRendererGetMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += mapRendererGetMapRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetMap()";
                    break;

                case ScriptNodeType.MapRendererSetTileSet:
                    // Get data
                    ScriptNodeHolePluggable mapRendererSetTileSetRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable tileset = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += mapRendererSetTileSetRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetTileSet( ";
                    stScript += tileset.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.MapRendererGetTileSet:
                    // Get data
                    ScriptNodeHolePluggable mapRendererGetTileSetRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += mapRendererGetTileSetRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetTileSet()";
                    break;

                // The font comes from general socket 1.
                case ScriptNodeType.TextRendererSetFont:
                    // Get data
                    ScriptNodeHolePluggable textRendererSetFontRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHolePluggable fontPluggable = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    stScript += textRendererSetFontRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetFont( " + fontPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.TextRendererGetFont:
                    // Get data
                    ScriptNodeHolePluggable textRendererGetFontRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += textRendererGetFontRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetFont()";
                    break;

                case ScriptNodeType.TextRendererSetText:
                    // Get data
                    ScriptNodeHolePluggable textRendererSetTextRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The text is a string hole, so it can be typed text or a plugged expression.
                    ScriptNodeHoleString stringPluggable = (ScriptNodeHoleString)Data.HoleValues[ 1 ];
                    stScript += textRendererSetTextRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetText( " + stringPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.TextRendererGetText:
                    // Get data
                    ScriptNodeHolePluggable textRendererGetTextRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += textRendererGetTextRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetText()";
                    break;

                case ScriptNodeType.TextRendererSetAlignment:
                    // Get data
                    ScriptNodeHolePluggable textRendererSetAlignmentRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The alignment uses its own hole type, which renders the value to pass.
                    ScriptNodeHoleTextAlignment textAlignmentPluggable = (ScriptNodeHoleTextAlignment)Data.HoleValues[ 1 ];
                    stScript += textRendererSetAlignmentRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetAlignment( " + textAlignmentPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.TextRendererGetAlignment:
                    // Get data
                    ScriptNodeHolePluggable textRendererGetAlignmentRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += textRendererGetAlignmentRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetAlignment()";
                    break;
                case ScriptNodeType.TextRendererGetTextWidth:
                    // Get data
                    ScriptNodeHolePluggable textRendererGetTextWidthRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleString optionalText = (ScriptNodeHoleString)Data.HoleValues[ 1 ];
                    stScript += textRendererGetTextWidthRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetTextWidth(";
                    // The text argument is optional. It is written when a node is plugged in or
                    // the typed text is non-empty; otherwise the call is "GetTextWidth()". Spaces
                    // are added only around a present argument.
                    if( optionalText.NodeId != uint.MaxValue || optionalText.RawValue != "" )
                        stScript += " " + optionalText.SerializeToLua( _script, _uiScriptAPIVersion ) + " ";
                    stScript += ")";
                    break;

                case ScriptNodeType.PhysicsSetBodyType:
                    // Get data
                    ScriptNodeHolePluggable physicsBodyTypeSetBodyTypeRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The body type uses its own hole type. A PhysicsBodyType node can supply the
                    // same kind of constant as an expression.
                    ScriptNodeHolePhysicsBodyType bodyTypePluggable = (ScriptNodeHolePhysicsBodyType)Data.HoleValues[ 1 ];
                    stScript += physicsBodyTypeSetBodyTypeRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetBodyType( " + bodyTypePluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsBodyType:
                    // Get data
                    string stBodyType = (string)Data.HoleValues[ 0 ];
                    // Appends hole 0's text to "Physics.BodyType.", so text B gives
                    // "Physics.BodyType.B".
                    stScript += "Physics.BodyType." + stBodyType;
                    break;

                case ScriptNodeType.PhysicsSetMass:
                    // Get data
                    ScriptNodeHolePluggable massSetMassRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The mass is a number socket.
                    ScriptNodeHoleNumber massPluggable = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += massSetMassRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetMass( " + massPluggable.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsSetFreezePositionOrRotation:
                    // Get data
                    ScriptNodeHolePluggable freezeSetFreezeRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // Hole 1 picks SetFreezeRotation when true and SetFreezePosition when false.
                    // The three boolean sockets at holes 2 to 4 give the x, y and z arguments.
                    bool bFreezeRotation = (bool)Data.HoleValues[ 1 ];
                    ScriptNodeHoleBoolean boolX = (ScriptNodeHoleBoolean)Data.HoleValues[ 2 ];
                    ScriptNodeHoleBoolean boolY = (ScriptNodeHoleBoolean)Data.HoleValues[ 3 ];
                    ScriptNodeHoleBoolean boolZ = (ScriptNodeHoleBoolean)Data.HoleValues[ 4 ];
                    string stFreezeRotation = bFreezeRotation ? "SetFreezeRotation" : "SetFreezePosition";
                    stScript += freezeSetFreezeRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":" + stFreezeRotation + "( " + boolX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + boolY.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + boolZ.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsSetupAsBox:
                    // Get data
                    ScriptNodeHolePluggable boxSetupAsBoxRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The box size is one vector socket.
                    ScriptNodeHoleVector3 boxSetupAsBoxSize = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += boxSetupAsBoxRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetupAsBox( " + boxSetupAsBoxSize.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsSetupAsSphere:
                    // Get data
                    ScriptNodeHolePluggable sphereSetupAsSphereRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The sphere radius is one number socket.
                    ScriptNodeHoleNumber sphereSetupAsSphereRadius = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += sphereSetupAsSphereRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetupAsSphere( " + sphereSetupAsSphereRadius.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsSetupAsCapsule:
                    // Get data
                    ScriptNodeHolePluggable capsuleSetupAsCapsuleRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // Radius comes from hole 1 and length from hole 2.
                    ScriptNodeHoleNumber capsuleSetupAsCapsuleRadius = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber capsuleSetupAsCapsuleLength = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    stScript += capsuleSetupAsCapsuleRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetupAsCapsule( " + capsuleSetupAsCapsuleRadius.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + capsuleSetupAsCapsuleLength.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsSetupAsMap:
                    // Get data
                    ScriptNodeHolePluggable mapSetupAsMapRenderer = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The map comes from hole 1 and the tile set from hole 2, both general
                    // sockets.
                    ScriptNodeHolePluggable mapToSetupAsMap = (ScriptNodeHolePluggable)Data.HoleValues[ 1 ];
                    ScriptNodeHolePluggable tileSetFromMap = (ScriptNodeHolePluggable)Data.HoleValues[ 2 ];
                    stScript += mapSetupAsMapRenderer.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetupAsMap( " + mapToSetupAsMap.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + tileSetFromMap.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += " )";
                    break;

                case ScriptNodeType.PhysicsWarpPosition:
                    // Get data
                    ScriptNodeHolePluggable warpPositionPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The warp target is a vector socket.
                    ScriptNodeHoleVector3 warpPositionValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += warpPositionPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":WarpPosition( " + warpPositionValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsOffsetPosition:
                    // Get data
                    ScriptNodeHolePluggable offsetPositionPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // Hole 1 set to true emits OffsetPositionOriented and false emits
                    // OffsetPosition. The offset vector comes from hole 2.
                    bool bOffsetPositionByOrientation = (bool)Data.HoleValues[ 1 ];
                    ScriptNodeHoleVector3 offsetPositionValue = (ScriptNodeHoleVector3)Data.HoleValues[ 2 ];
                    string stOffsetPositionByOrientation = bOffsetPositionByOrientation ? "OffsetPositionOriented" : "OffsetPosition";
                    stScript += offsetPositionPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":" + stOffsetPositionByOrientation + "( " + offsetPositionValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsWarpEulerAngles:
                    // Get data
                    ScriptNodeHolePluggable warpOrientationPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The Euler-angle warp takes a vector; the quaternion warp below takes a
                    // quaternion hole instead.
                    ScriptNodeHoleVector3 warpOrientationValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += warpOrientationPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":WarpEulerAngles( " + warpOrientationValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsWarpOrientation:
                    // Get data
                    ScriptNodeHolePluggable warpQuaternionPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleQuaternion warpQuaternionOffset = (ScriptNodeHoleQuaternion)Data.HoleValues[ 1 ];
                    stScript += warpQuaternionPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":WarpOrientation( " + warpQuaternionOffset.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The two offset-orientation cases mirror the warp cases: a vector for Euler
                // angles, a quaternion for orientation.
                case ScriptNodeType.PhysicsOffsetEulerAngles:
                    // Get data
                    ScriptNodeHolePluggable offsetOrientationPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 offsetOrientationOffset = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += offsetOrientationPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":OffsetEulerAngles( " + offsetOrientationOffset.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsOffsetOrientation:
                    // Get data
                    ScriptNodeHolePluggable offsetQuaternionPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleQuaternion offsetQuaternionOffset = (ScriptNodeHoleQuaternion)Data.HoleValues[ 1 ];
                    stScript += offsetQuaternionPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":OffsetOrientation( " + offsetQuaternionOffset.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The velocity getters take only the receiver; the setters add a vector socket at
                // hole 1.
                case ScriptNodeType.PhysicsGetLinearVelocity:
                    // Get data
                    ScriptNodeHolePluggable getLinearVelocityPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += getLinearVelocityPhysics.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetLinearVelocity()";
                    break;

                case ScriptNodeType.PhysicsSetLinearVelocity:
                    // Get data
                    ScriptNodeHolePluggable linearVelocityPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 linearVelocityValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += linearVelocityPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetLinearVelocity( " + linearVelocityValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsGetAngularVelocity:
                    // Get data
                    ScriptNodeHolePluggable getAngularVelocityPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += getAngularVelocityPhysics.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetAngularVelocity()";
                    break;

                case ScriptNodeType.PhysicsSetAngularVelocity:
                    // Get data
                    ScriptNodeHolePluggable angularVelocityPhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 angularVelocityValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += angularVelocityPhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetAngularVelocity( " + angularVelocityValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsApplyForceOrImpulse:
                    // Get data
                    ScriptNodeHolePluggable forcePhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // Hole 1 set to true emits ApplyImpulse and false emits ApplyForce. The vector
                    // comes from hole 2.
                    bool bImpulse = (bool)Data.HoleValues[ 1 ];
                    ScriptNodeHoleVector3 forceValue = (ScriptNodeHoleVector3)Data.HoleValues[ 2 ];
                    string stForceType = bImpulse ? ":ApplyImpulse( " : ":ApplyForce( ";
                    stScript += forcePhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += stForceType + forceValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsApplyTorqueOrAngularImpulse:
                    // Get data
                    ScriptNodeHolePluggable torquePhysics = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // Hole 1 set to true emits ApplyAngularImpulse and false emits ApplyTorque.
                    // The vector comes from hole 2.
                    bool bAngularImpulse = (bool)Data.HoleValues[ 1 ];
                    ScriptNodeHoleVector3 torqueValue = (ScriptNodeHoleVector3)Data.HoleValues[ 2 ];
                    string stTorqueType = bAngularImpulse ? ":ApplyAngularImpulse( " : ":ApplyTorque( ";
                    stScript += torquePhysics.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += stTorqueType + torqueValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsGetFriction:
                    // Get data
                    ScriptNodeHolePluggable getFrictionPhysicsR = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += getFrictionPhysicsR.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetFriction()";
                    break;

                // The friction setter takes a number, while the anisotropic one below takes a
                // vector.
                case ScriptNodeType.PhysicsSetFriction:
                    // Get data
                    ScriptNodeHolePluggable frictionPhysicsR = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber frictionValue = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += frictionPhysicsR.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetFriction( " + frictionValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.PhysicsGetAnisotropicFriction:
                    // Get data
                    ScriptNodeHolePluggable getAnisotropicFrictionPhysicsR = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += getAnisotropicFrictionPhysicsR.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetAnisotropicFriction()";
                    break;

                case ScriptNodeType.PhysicsSetAnisotropicFriction:
                    // Get data
                    ScriptNodeHolePluggable anisotropicFrictionPhysicsR = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleVector3 anisotropicFrictionValue = (ScriptNodeHoleVector3)Data.HoleValues[ 1 ];
                    stScript += anisotropicFrictionPhysicsR.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetAnisotropicFriction( " + anisotropicFrictionValue.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // The coordinates are three number sockets in x, y, z order at holes 1 to 3. The
                // map expression from hole 0 is the receiver.
                case ScriptNodeType.MapGetBlockIDAt:
                    // Get data
                    ScriptNodeHolePluggable mapGetBlockIDAtMap = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mapGetBlockIDAtX = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber mapGetBlockIDAtY = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    ScriptNodeHoleNumber mapGetBlockIDAtZ = (ScriptNodeHoleNumber)Data.HoleValues[ 3 ];
                    stScript += mapGetBlockIDAtMap.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetBlockIDAt( " + mapGetBlockIDAtX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + mapGetBlockIDAtY.SerializeToLua( _script, _uiScriptAPIVersion ) + ",";
                    stScript += mapGetBlockIDAtZ.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.MapGetBlockOrientationAt:
                    // Get data
                    ScriptNodeHolePluggable mapGetBlockOrientationAtMap = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mapGetBlockOrientationAtX = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber mapGetBlockOrientationAtY = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    ScriptNodeHoleNumber mapGetBlockOrientationAtZ = (ScriptNodeHoleNumber)Data.HoleValues[ 3 ];
                    stScript += mapGetBlockOrientationAtMap.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetBlockOrientationAt( " + mapGetBlockOrientationAtX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + mapGetBlockOrientationAtY.SerializeToLua( _script, _uiScriptAPIVersion ) + ",";
                    stScript += mapGetBlockOrientationAtZ.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                // Six holes in order: map, x, y, z, block id, then an orientation hole of its own
                // type. They are emitted in that same order.
                case ScriptNodeType.MapSetBlockAt:
                    // Get data
                    ScriptNodeHolePluggable mapSetBlockAt = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber mapSetBlockAtX = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    ScriptNodeHoleNumber mapSetBlockAtY = (ScriptNodeHoleNumber)Data.HoleValues[ 2 ];
                    ScriptNodeHoleNumber mapSetBlockAtZ = (ScriptNodeHoleNumber)Data.HoleValues[ 3 ];
                    ScriptNodeHoleNumber mapSetBlockAtId = (ScriptNodeHoleNumber)Data.HoleValues[ 4 ];
                    ScriptNodeHoleMapBlockOrientation mapSetBlockAtOrientation = (ScriptNodeHoleMapBlockOrientation)Data.HoleValues[ 5 ];
                    stScript += mapSetBlockAt.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":SetBlockAt( " + mapSetBlockAtX.SerializeToLua( _script, _uiScriptAPIVersion ) + ", " + mapSetBlockAtY.SerializeToLua( _script, _uiScriptAPIVersion ) + ",";
                    stScript += mapSetBlockAtZ.SerializeToLua( _script, _uiScriptAPIVersion ) + "," + mapSetBlockAtId.SerializeToLua( _script, _uiScriptAPIVersion ) + ",";
                    stScript += mapSetBlockAtOrientation.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.MapBlockOrientation:
                    // Get data
                    BlockOrientation eOrientation = (BlockOrientation)Data.HoleValues[ 0 ];
                    // Enum ToString yields the member name, so the Lua constant mirrors the C#
                    // BlockOrientation member names exactly. Renaming a member changes the
                    // generated Lua.
                    stScript += "Map.BlockOrientation." + eOrientation.ToString();
                    break;

                case ScriptNodeType.TileSetGetBlockTypeShape:
                    // Get data
                    ScriptNodeHolePluggable tileSetGetBlockTypeShapeTileSet = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The block type id is a number socket at hole 1.
                    ScriptNodeHoleNumber tileSetBlockTypeShapeID = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += tileSetGetBlockTypeShapeTileSet.SerializeToLua( _script, _uiScriptAPIVersion );
                    stScript += ":GetBlockTypeShape( " + tileSetBlockTypeShapeID.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.SoundPlay:
                    // Get data
                    ScriptNodeHolePluggable soundPlaySound = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // This emits the same text as SoundInstancePlay; only the expected receiver
                    // differs.
                    stScript += soundPlaySound.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Play()";
                    break;

                case ScriptNodeType.SoundCreateInstance:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceSound = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The created instance is the result of this expression, so this node is
                    // typically plugged into another hole or assigned.
                    stScript += soundInstanceSound.SerializeToLua( _script, _uiScriptAPIVersion ) + ":CreateInstance()";
                    break;

                // The sound instance methods below all call on the expression in hole 0. Setters
                // add one socket from hole 1, and getters take no arguments.
                case ScriptNodeType.SoundInstancePlay:
                    // Get data
                    ScriptNodeHolePluggable soundInstancePlayInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstancePlayInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Play()";
                    break;

                case ScriptNodeType.SoundInstanceStop:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceStopInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceStopInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Stop()";
                    break;

                case ScriptNodeType.SoundInstancePause:
                    // Get data
                    ScriptNodeHolePluggable soundInstancePauseInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstancePauseInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Pause()";
                    break;

                case ScriptNodeType.SoundInstanceResume:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceResumeInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceResumeInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":Resume()";
                    break;

                case ScriptNodeType.SoundInstanceGetState:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceGetStateInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceGetStateInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetState()";
                    break;

                case ScriptNodeType.SoundInstanceSetLoop:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceSetLoopInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The loop flag is a boolean socket rendered as the single argument.
                    ScriptNodeHoleBoolean loop = (ScriptNodeHoleBoolean)Data.HoleValues[ 1 ];
                    stScript += soundInstanceSetLoopInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":SetLoop( " + loop.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.SoundInstanceGetLoop:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceGetLoopInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceGetLoopInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetLoop()";
                    break;

                case ScriptNodeType.SoundInstanceSetVolume:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceSetVolumeInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    // The volume, pitch and pan setters each take one number socket from hole 1.
                    ScriptNodeHoleNumber volume = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += soundInstanceSetVolumeInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":SetVolume( " + volume.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.SoundInstanceGetVolume:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceGetVolumeInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceGetVolumeInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetVolume()";
                    break;

                case ScriptNodeType.SoundInstanceSetPitch:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceSetPitchInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber pitch = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += soundInstanceSetPitchInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":SetPitch( " + pitch.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.SoundInstanceGetPitch:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceGetPitchInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceGetPitchInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetPitch()";
                    break;

                case ScriptNodeType.SoundInstanceSetPan:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceSetPanInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    ScriptNodeHoleNumber pan = (ScriptNodeHoleNumber)Data.HoleValues[ 1 ];
                    stScript += soundInstanceSetPanInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":SetPan( " + pan.SerializeToLua( _script, _uiScriptAPIVersion ) + " )";
                    break;

                case ScriptNodeType.SoundInstanceGetPan:
                    // Get data
                    ScriptNodeHolePluggable soundInstanceGetPanInstance = (ScriptNodeHolePluggable)Data.HoleValues[ 0 ];
                    stScript += soundInstanceGetPanInstance.SerializeToLua( _script, _uiScriptAPIVersion ) + ":GetPan()";
                    break;
            }

            // Add next statement
            if( DownNodeId != uint.MaxValue )
                stScript += "\n" + _script.NodesById[ DownNodeId ].SerializeToLua( _script, _iIndentationLevel, _uiScriptAPIVersion );

            // The chaining step just above runs for every node type, so pieces as well as
            // statements continue into their down node. The returned text has no trailing newline
            // except after events and comments, so callers that embed a child add their own.
            return stScript;
        }
    }
}
