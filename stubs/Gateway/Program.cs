// Stand-in for the EM2S gateway server (the maker's server, which can't be had here): see GatewayStandIn.cs.
await Lordetro.Em2s.Gateway.StandIn.GatewayStandIn.Build(args).RunAsync();
