/*
 * Three solution-info filters, each deciding from one check whether a market is passed on:
 * solvable with ShouldSolve(true), solvable with ShouldSolve(false), or not yet solved. None of
 * them takes configuration, so each ParseXml hands every child node to ProcessUnknownNode,
 * including comment and text nodes.
 */
using System;
using Xcam.Utils;

namespace Xcam.Solutions
{
	//! Ensures solution info is solvable and uses NR solver
	class SolvableNRSolutionInfoFilter : ISolutionInfoFilter, IParsable
	{
		public static string XmlNameStatic { get { return "solvable-nr-solution-info-filter"; } }

		public virtual bool AcceptSolutionInfo(SolutionInfo solutionInfo)
		{
			// This filter differs from SolvableSolutionInfoFilter only in passing true here.
			return solutionInfo.ShouldSolve(true);
		}

		public virtual void ParseXml(System.Xml.XmlNode infoNode)
		{
			foreach (System.Xml.XmlNode childNode in infoNode.ChildNodes) {
				Utils.XmlHelper.ProcessUnknownNode(this, childNode.Name);
			}
		}
	}

	//! Ensures solution info is solvable
	class SolvableSolutionInfoFilter : ISolutionInfoFilter, IParsable
	{
		public static string XmlNameStatic { get { return "solvable-solution-info-filter"; } }

		public virtual bool AcceptSolutionInfo(SolutionInfo solutionInfo)
		{
			return solutionInfo.ShouldSolve(false);
		}

		public virtual void ParseXml(System.Xml.XmlNode infoNode)
		{
			foreach (System.Xml.XmlNode childNode in infoNode.ChildNodes) {
				Utils.XmlHelper.ProcessUnknownNode(this, childNode.Name);
			}
		}
	}

	//! Ensures solution info is unsolved
	class UnsolvedSolutionInfoFilter : ISolutionInfoFilter, IParsable
	{
		public static string XmlNameStatic { get { return "unsolved-solution-info-filter"; } }

		public virtual bool AcceptSolutionInfo(SolutionInfo solutionInfo)
		{
			// Checks only IsSolved, so an unsolved market is accepted even if it is not solvable.
			return !solutionInfo.IsSolved;
		}

		public virtual void ParseXml(System.Xml.XmlNode infoNode)
		{
			foreach (System.Xml.XmlNode childNode in infoNode.ChildNodes) {
				Utils.XmlHelper.ProcessUnknownNode(this, childNode.Name);
			}
		}
	}
}
