// Stand-in for the outside voting systems' servers: not the real services.
VotingStub.StandIn.build(args).Run();
