/*
 * Holds the saved settings of one logic node as plain settable properties, so a single type can
 * describe every node kind. LogicNode.ToConfig fills Type, Text, Location, Comment, the connector
 * entries and the fill color, and the other properties keep their defaults unless set elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LORREVEX.Framework.LogicDesigner
{
    public class LogicNodeConfig
    {
        public bool Input1Default { get; set; }

        public bool Input2Default { get; set; }

        public bool Input3Default { get; set; }

        public bool Input4Default { get; set; }

        public bool InvertOutput { get; set; }

        public bool InvertInput1 { get; set; }

        public bool InvertInput2 { get; set; }

        public bool InvertInput3 { get; set; }

        public bool InvertInput4 { get; set; }

        public string Text { get; set; }

        public Point Location { get; set; }

        public string Comment { get; set; }

        public LogicNodeType Type { get; set; }

        /// <summary>
        /// One entry per input connector, matched by position on load; FromConfig reads it without
        /// a null check.
        /// </summary>
        public List<ConnectorConfig> InputConnectors { get; set; }

        public ConnectorConfig OutputConnector { get; set; }

        public string Input { get; set; }

        public string Output { get; set; }

        public ConnectorStatus InitStatus { get; set; }

        public bool SetOnlyOnChanges { get; set; }

        public string SetStringHigh { get; set; }

        public string SetStringLow { get; set; }

        public double SetValueHigh { get; set; }

        public double SetValueLow { get; set; }

        public SetValueType SetValueType { get; set; }

        public EdgeMode EdgeMode { get; set; }

        public bool DisableInputDuringOutput { get; set; }

        public int InputHoldTime { get; set; }

        public int OutputHoldTime { get; set; }

        public string GlobalVariable { get; set; }

        public int Delay { get; set; }

        public Size Size { get; set; }

        /// <summary>
        /// Red, green and blue only; alpha is not stored.
        /// </summary>
        public ColorHelper FillColorHelper { get; set; }

        public string ScriptFunction { get; set; }

        public string Title { get; set; }

        public string NodeName { get; set; }

        public FlipFlopType FlipFlopType { get; set; }

        public bool Optimize { get; set; }

        public string VirtualInput { get; set; }

        /// <summary>
        /// Optimize starts as true, so a config that never sets it reads true; the other bools
        /// start false.
        /// </summary>
        public LogicNodeConfig()
        {
            Optimize = true;
        }
    }
}
